public class FContainer : FNode {}

public class FRenderer {}

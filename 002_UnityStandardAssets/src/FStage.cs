public class FStage : FContainer {}

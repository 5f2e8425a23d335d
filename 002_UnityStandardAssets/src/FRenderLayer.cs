public class FRenderLayer {}

public class FRenderLayerGameObjects : FRenderLayer {}

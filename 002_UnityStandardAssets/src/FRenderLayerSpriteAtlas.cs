public class FRenderLayerSpriteAtlas : FRenderLayer {}

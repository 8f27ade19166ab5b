/*
 * Holds global defaults read elsewhere: starting capacities for three sprite node queues and three
 * 2D node start depths.
 */
namespace RenderLib
{
    public static class Settings
    {
        public static int InitialSpriteNodeOpaqueQueueSize = 128;
        public static int InitialSpriteNodeBackgroundTransparencyQueueSize = 32;
        public static int InitialSpriteNodeForegroundTransparencyQueueSize = 64;

        public static float[] Node2DStartDepth = new float[] { 1.0f, 0.025f, 0.0125f };
    }
}

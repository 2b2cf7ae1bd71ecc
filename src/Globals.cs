namespace SteinkraftXNA
{
    class Globals
    {


        // Screen resolution, adjusted in initialize
        public static int ScrW = 800, ScrH = 480;

        // whether we are set to fullscreen
        public static bool Fullscreen = true;
        
        // Mathematical, scientific
        public const float Pi = 3.1415927f;


        // All images/textures are provided at 256*256, so no other texture
        // size can even be used, anyway, as tiling is required. (this will be relevant
        // once we have null texture)
        public const float ActTexSize = 256;

        // Texture size for all UVs in powers of two. 128 = 256/2. (bad code, should be generated
        // automatically)
        public const int TexMapSize = 128;

        // Tex coordinates in powers of two.
        public const int TexSize = 16;

        // Conversion factor from absolute UV to fractions according to TexSize
        public const float TexCoordFactor = 0.0625f;

        // Number of actual textures
        public const int NumTextures = 64;

        // Textures per Row and per Col in texture map
        public const int NumTexPerRow = 8;

        public const string VersionStr = "05";
        /// <summary>
        /// Both parts are constants, so the caption is fixed at compile time.
        /// </summary>
        public const string Caption = "PetraVis" + VersionStr;
        
        public static InputMethodType ActiveInputMethod = InputMethodType.RipoffDPAD;

        // Max visible range of chunks
        // see ChunkRenderer.setCurrentCam(ConstCam cam)
        // note: has to be at least 2! in order to always see all direct neighbours
        // when above a corner
        public static int GAdjChunkDist;


        public const float Fov = 70.0f;

        /// <summary>
        /// This is 70 degrees, about 1.2217 radians. It repeats the literal from Fov, so the two
        /// must be changed together.
        /// </summary>
        public const float FovRad = 70*Pi/180.0f;

        // 1 cm, has to be this small, otherwise we wouldn't be able to render
        // blocks extremely close to us
        public const float NearPlane = 0.01f;

        // The minimum distance to the player of a block to be removed (0.1 = 10cm)
        public const float MinDist = 0.1f;

        // Setting, whether this application is running in game mode or not. Is true
        // whenever a touch device is being used. In future, will adjust the interface
        // to the player's needs.
        public const bool PhoneMode = true;

        // Correction terms: Allow us to locate objects in the future and
        // to interpolate between states
        
        // Idea behind this is to account for processing delay
        public const float CorrTerm = 0.1f;
        public const float CorrTerm2 = 0f;
        public const float CorrTerm3 = 0.999f;
        
        // Whether survival mode is currently active
        public static bool Survival;
        public static bool Lite = false;

        // Used to scale down gui elements on small displays in the Buttons class

        public static float ScaleFactor = ScrH / 320f * 1.5f;

        public static VisualDetailType VisualDetail = VisualDetailType.Medium;
    }
}

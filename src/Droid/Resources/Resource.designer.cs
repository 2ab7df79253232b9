// The ids of the head's resources (Resources/ and its manifest), as the build of an Android app generates them.
// In the global namespace, so that both Rentatia.Droid and FCMClient reach it.
public partial class Resource
{
    public static class Drawable
    {
        public const int flag = 0x7f020000;
        public const int pin_1_active = 0x7f020001;
        public const int pin_1_normal = 0x7f020002;
        public const int pin_2_active = 0x7f020003;
        public const int pin_2_normal = 0x7f020004;
        public const int pin_3_active = 0x7f020005;
        public const int pin_3_normal = 0x7f020006;
        public const int pin_4_active = 0x7f020007;
        public const int pin_4_normal = 0x7f020008;
        public const int pin_miscelanea = 0x7f020009;
        public const int pin_restaurantes_active = 0x7f02000a;
        public const int pin_restaurantes_normal = 0x7f02000b;
    }

    public static class Layout
    {
        public const int Toolbar = 2130903111;
    }

    public static class Style
    {
        public const int MyTheme = 0x7f0b0000;
    }
}

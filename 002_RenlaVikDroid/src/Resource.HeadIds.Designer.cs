// The resource ids the head uses that the other designer parts (Resource, Style,
// StyleableAndXml) lack, numbered as aapt2 numbers them (types in alphabetical order after
// xml's 0x7f13, names in alphabetical order).
namespace RenlaVik.Droid {
    
    
    public partial class Resource {
        
        public partial class Style {
            
            // aapt resource value: 0x7f120000
            public const int MainTheme = 2131886080;
        }
        
        public partial class Color {
            
            // aapt resource value: 0x7f050000
            public const int colorPrimary = 2131034112;
            
            static Color() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Color() {
            }
        }
        
        public partial class Drawable {
            
            // aapt resource value: 0x7f070000
            public const int notification_icon = 2131165184;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
        
        public partial class Layout {
            
            // aapt resource value: 0x7f0c0000
            public const int tabs = 2131492864;
            
            // aapt resource value: 0x7f0c0001
            public const int toolbar = 2131492865;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
    }
}

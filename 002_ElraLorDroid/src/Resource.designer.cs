#pragma warning disable 1591

namespace ElraLor.Droid {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public partial class Transition {
			
			// aapt resource value: 0x7f060000
			public const int lb_browse_enter_transition = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int lb_browse_entrance_transition = 2131099649;
			
			// aapt resource value: 0x7f060002
			public const int lb_browse_headers_in = 2131099650;
			
			// aapt resource value: 0x7f060003
			public const int lb_browse_headers_out = 2131099651;
			
			// aapt resource value: 0x7f060004
			public const int lb_browse_return_transition = 2131099652;
			
			// aapt resource value: 0x7f060005
			public const int lb_details_enter_transition = 2131099653;
			
			// aapt resource value: 0x7f060006
			public const int lb_details_return_transition = 2131099654;
			
			// aapt resource value: 0x7f060007
			public const int lb_enter_transition = 2131099655;
			
			// aapt resource value: 0x7f060008
			public const int lb_guidedstep_activity_enter = 2131099656;
			
			// aapt resource value: 0x7f060009
			public const int lb_guidedstep_activity_enter_bottom = 2131099657;
			
			// aapt resource value: 0x7f06000a
			public const int lb_return_transition = 2131099658;
			
			// aapt resource value: 0x7f06000b
			public const int lb_shared_element_enter_transition = 2131099659;
			
			// aapt resource value: 0x7f06000c
			public const int lb_shared_element_return_transition = 2131099660;
			
			// aapt resource value: 0x7f06000d
			public const int lb_title_in = 2131099661;
			
			// aapt resource value: 0x7f06000e
			public const int lb_title_out = 2131099662;
			
			// aapt resource value: 0x7f06000f
			public const int lb_vertical_grid_enter_transition = 2131099663;
			
			// aapt resource value: 0x7f060010
			public const int lb_vertical_grid_entrance_transition = 2131099664;
			
			// aapt resource value: 0x7f060011
			public const int lb_vertical_grid_return_transition = 2131099665;
			
			static Transition() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Transition() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7f080000
			public const int xamarin_essentials_fileprovider_file_paths = 2131230720;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591

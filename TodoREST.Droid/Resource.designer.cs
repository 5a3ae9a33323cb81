#pragma warning disable 1591

namespace TodoREST.Droid {
	
	
	/// <summary>
	///  Aapt automatically generated file that contains references to all Android package resources.
	/// Since this code is generated automatically, please do not modify it.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}

#pragma warning restore 1591

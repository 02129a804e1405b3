#pragma warning disable 1591

namespace Acquisition.Droid {
	
	
	/// <summary>
	///  A proveedor de recursos de clase. Esta clase expone identificadores de recurso integrados en el
	///  proyecto.
	///  
	///  Esta clase se genera automáticamente a partir de los recursos de la aplicación. Agregue, quite o modifique los archivos de recursos a una carpeta /Resources del proyecto
	///  dentro de este proyecto y la clase Resource correspondiente volverá a generarse con los identificadores correspondientes.
	/// 
	///  No modifique manualmente este archivo.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.99")]
	public partial class Resource {
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591

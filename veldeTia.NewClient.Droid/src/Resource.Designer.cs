#pragma warning disable 1591

namespace veldeTia.NewClient.Droid
{
	
	/// <summary>
	/// Ресурсы, сгенерированные на основе ResourceDesigner.cs
	/// Этот файл был создан с помощью средства.
	/// Изменения в нем могут привести к неправильному выполнению и будут утеряны, если
	/// код создается заново.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591

namespace veldeTia.NewClient
{
	public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
	{
	}
}

// Stand-in for Mono.Android's Android.Runtime.ResourceIdManager (not served). On a device it
// reconciles resource ids of referenced libraries with the app's; here every id in
// Resource.Designer.cs is already a final constant, so there is nothing to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

using System.Web;
using System.Web.Optimization;

namespace CloudJourneyApi
{
    public class BundleConfig
    {
        // For more information on bundling, visit https://go.microsoft.com/fwlink/?LinkID=303951
        public static void RegisterBundles(BundleCollection bundles)
        {
        }
    }
}

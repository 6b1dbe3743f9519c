// Stand-in for Microsoft.AspNet.Web.Optimization (not served here): only the type that BundleConfig names.
using System.Collections.Generic;

namespace System.Web.Optimization
{
    public class BundleCollection : List<object>
    {
    }
}

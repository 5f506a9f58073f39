// Stand-in for RegNow, the outside reseller service that sells the licence; that service is not
// rebuilt here. It gives no purchase address, so the program keeps its own.
namespace Animation
{
	public class RegNow
	{
		public string RegNowBuyURL = "";
	}
}

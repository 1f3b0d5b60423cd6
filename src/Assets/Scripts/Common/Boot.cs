// Sets up the objects outside the scenes: the web-view plug-in with its ad banner, left out once the ads are removed.
public class Boot {
	public static void InitExteriorObj (bool no_ads) {
		WebMediator.Install (no_ads);
	}
}

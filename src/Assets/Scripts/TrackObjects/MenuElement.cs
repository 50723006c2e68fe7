/*
 * Base for items shown in menus, carrying a flag for GUI highlighting.
 */
namespace AssemblyCSharp.TrackObjects
{
	public abstract class MenuElement
	{
		public bool HighlightedInGUI {
			get;
			set;
		}
	}
}

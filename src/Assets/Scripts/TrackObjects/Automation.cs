/*
 * Holds one automation from a server response: its id, name, comment and a State of On or Off
 * taken from whether it is running.
 */
using static AssemblyCSharp.NetworkCommunication.GTMobileCommands;

namespace AssemblyCSharp.TrackObjects
{
	public class Automation : MenuElement
	{
		public string Id;
		public string Name;
		public string Comment;
		
		public AutomationState State;
		
		public Automation(ServerResponseAutomation gtmc)
		{
			this.Id = gtmc.AutomationId;
			this.Name = string.Empty;
			this.Comment = gtmc.Comment;
			this.State = gtmc.IsRunning ? AutomationState.On : AutomationState.Off;
			this.Name = gtmc.Name;
		}
		
		public void ToggleState()
		{
			if (this.State == AutomationState.On)
			{
				this.State = AutomationState.On;
			}
			else
				this.State = AutomationState.Off;
		}
	}
}

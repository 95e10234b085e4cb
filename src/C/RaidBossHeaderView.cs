/*
 * Fills the raid event header with the event name and description from the current user's raid
 * status, read in AfterInit; when that status is null nothing is shown, and UpdateView assumes the
 * status is set.
 */
using UnityEngine;
using Models;
using Utility;

namespace C
{
	public class RaidBossHeaderView : drataLorSceneBehaviour
	{
		public User user;
		public RaidBossStatusStructure Structure;
		
		public override void AfterInit()
		{
			user = G.Instance.User;
			Structure = user.St.RaidBoss;
			if(Structure == null)
				return;
			
			UpdateView();			
		}
		
		public void UpdateView()
		{
			GameObject go_EventTexts = transform.FindChild("EventTexts").gameObject;
			
			GameObject go_EventName = go_EventTexts.transform.FindChild("EventName").gameObject;
			GameObject go_EventDesc = go_EventTexts.transform.FindChild("EventDesc").gameObject;
			UpdateText(go_EventName, Structure.EventName);
			UpdateText(go_EventDesc, Structure.EventDesc);
		}
	}
}

/*
 * At scene start, finds raid battles that the user joined which ended with the boss crushed, where
 * the user did not land the crushing blow and has not yet been notified of the reward, then shows
 * a popup about the join reward. The user's deactivated battle list is narrowed in stages, and the
 * result goes to a notification model whose Process callback reports success. The popup names only
 * the last battle returned, with the boss, its level and the crushing player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Models;
using Utility;

public class RaidRewardNotification : C.drataLorSceneBehaviour
{
	protected User user;
	
	protected static RaidRewardNotification instance;
	/// <summary>
	/// Finds the component in the scene on first access and caches it; if none exists, logs an
	/// error, returns null and searches again on the next access.
	/// </summary>
	public static RaidRewardNotification Instance
	{
		get
		{
			if (instance == null) {
				instance = (RaidRewardNotification)FindObjectOfType (typeof(RaidRewardNotification));
				if (instance == null)
					Logger.LogError ("RaidRewardNotification Instance Error");
			}
			
			return instance;
		}
	}
	
	public override void AfterInit()
	{
		user = G.Instance.User;
		
		G.Instance.StartCoroutine(Notification());	
	}
	
	public IEnumerator Notification()
	{
		// Each stage that yields an empty list ends the coroutine before any request is made.
		var raidDeActiveList = user.St.RaidBoss.DeActiveBbList;
		if(raidDeActiveList.Count <= 0)
			yield break;
		
		var crushList = getCrushedRaidBossList(raidDeActiveList);
		if(crushList.Count <= 0)
			yield break;
		
		var bbList = detectJoinRaidBossList(crushList);
		if(bbList.Count <= 0)
			yield break;
		
		var notification = new Models.RaidRewardNotification();
		notification.Init();
		
		notification.SetRaidBbKeys(bbList);
		
		yield return G.Instance.StartCoroutine(notification.Process((result) =>
		{
			if(result)
			{
				var count = notification.St.RaidBbs.Count;
				if(count <= 0)
					return;
				
				// Only the last returned battle is reported, however many battles came back.
				var key = notification.St.RaidBbs[count - 1];
				
				var msg = string.Format(
					C.FormatText.RAID_GET_BATTLE_JOIN_REWARD,
					key.Boss.Name,
					key.BossLevel.ToString(),
					key.CrushMember.CachedUser.Nickname
				);
				
				NormalPopup.Instance.Show(msg, "OK", null, 150);
			}
		}));
		
		yield return null;
	}
	
	/// <summary>
	/// Keeps only the battles marked as crushed, in their original order.
	/// </summary>
	protected List<RaidBossBattleStructure> getCrushedRaidBossList(List<RaidBossBattleStructure> deActiveList)
	{
		var max = deActiveList.Count;
		var list = new List<RaidBossBattleStructure>();
		
		for(int i = 0;i < max;++i)
		{
			var bb = deActiveList[i] as RaidBossBattleStructure;
			
			if(!bb.IsCrushed)
				continue;
			
			list.Add(bb);
		}
		
		return list;
	}
	
	/// <summary>
	/// First keeps the battles where the user is a member, then keeps those where the user's own
	/// member entry is neither the crusher nor already reward-notified; a battle that the user
	/// finished off is dropped here.
	/// </summary>
	protected List<RaidBossBattleStructure> detectJoinRaidBossList(List<RaidBossBattleStructure> bbList)
	{
		var max = bbList.Count;
		var list = new List<RaidBossBattleStructure>();
		for(int i = 0;i < max; ++i)
		{
			var bb = bbList[i];
			if(!bb.IsMember(user.St))
				continue;
			list.Add(bb);
		}
		
		bool hit = false;
		max = list.Count;
		var deActiveList = new List<RaidBossBattleStructure>();
		for(int i = 0;i < max;++i)
		{
			var bb = list[i];
			hit = false;
			var members = bb.GetMembers();
			for(int j = 0;j < members.Count;++j)
			{
				var member = members[j];
				if(member.CachedUser.Id != user.St.Id)
					continue;
				
				if(member.IsCrusher)
					continue;
				
				if(member.IsRewardNotified)
					continue;
				
				hit = true;
			}
			
			if(!hit)
				continue;
			
			deActiveList.Add(bb);
		}
		
		return deActiveList;
	}
}

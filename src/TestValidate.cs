/*
 * Validates loaded master and user data in one pass and throws at the first broken rule, so Pass
 * is never reached on failure. Card skills need a description. Card and leader skills that have
 * attack actions need AttackCount and AttackCountMax above zero, with the count not above the max.
 * Quests held by the user must have all restrictions cleared, every quest needs a nonzero SortKey,
 * and every enemy card needs a CardAbilityIds list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Models;
using Utility;

public class TestValidate : drataLorTestBaseBehaviour
{
    public override System.Collections.IEnumerator StartTest()
    {
        // The order only decides which error surfaces first.
        TestCardSkills();
        TestLeaderSkills();
        TestUquests();
        TestQuests();
        TestEnemyCards();

        IntegrationTest.Pass (gameObject);
        yield break;
    }
    
    public void TestEnemyCards()
    {
        var enemyCards = EnemyCardStructure.All();
        foreach (var enemyCard in enemyCards)
        {
        	// A null list fails, while an empty list passes.
        	if (enemyCard.CardAbilityIds == null)
        	{
        	    throw new Exception("EnemyCard.CardAbilityIdsが必要です！！");
        	}
        }
    }
    
    public void TestQuests()
    {
        var quests = QuestStructure.All();
        foreach (var quest in quests)
        {
            // A SortKey of 0 is treated as missing.
            if (quest.SortKey == 0)
            {
                throw new Exception("Quest.SortKeyが必要です！！");
            }
        }
    }
    
    
    
    public void TestUquests()
    {
        var user = Singleton<G>.Instance.User.St;
        for (int i = 0; i < user.UQuests.Count; i++)
        {
            QuestStructure quest = user.UQuests[i].Quest;
            // いまのサーバーでは、未公開クエストが入っちゃってるのでスキップ
            if (quest == null) { continue; }
            // Every remaining user quest must already satisfy all of its restrictions for this
            // user.
            if (!quest.AllRestrictionIsCleared(user))
            {
                throw new Exception("未公開のクエストはuser.UQuestsに入らない仕様でお願いします！！！");
            }
        }
    }
    
    public void TestLeaderSkills()
    {
        var skills = LeaderCardSkillStructure.All();
            
        for (int i = 0; i < skills.Count; i++)
        {
            var actions = skills[i].GetAttackActions();
            // Skills with no attack actions (null) skip the count checks.
            if (actions != null)
            {
                if (skills[i].AttackCountMax <= 0)
                {
                    throw new System.Exception("Validate Error LeaderCardSkillStructure.AttackCountMax");
                }
                if (skills[i].AttackCount <= 0)
                {
                    throw new System.Exception("Validate Error LeaderCardSkillStructure.AttackCount");
                }
                // For example, AttackCount 3 with a max of 2 fails, while 2 with 2 passes.
                if (skills[i].AttackCount > skills[i].AttackCountMax)
                {
                    throw new System.Exception("Validate Error LeaderCardSkillStructure.AttackCount compare with LeaderCardSkillStructure.AttackCountMax");
                }
            }
        }
    }
    
    public void TestCardSkills()
    {
        var skills = CardSkillStructure.All();
            
        for (int i = 0; i < skills.Count; i++)
        {
            // Both null and empty descriptions fail.
            if (System.String.IsNullOrEmpty(skills[i].Desc))
            {
                throw new System.Exception("Validate Error CardSkillStructure.Desc");
            }
            
            var actions = skills[i].GetAttackActions();
            if (actions != null)
            {
                if (skills[i].AttackCountMax <= 0)
                {
                    throw new System.Exception("Validate Error CardSkillStructure.AttackCountMax");
                }
                if (skills[i].AttackCount <= 0)
                {
                    throw new System.Exception("Validate Error CardSkillStructure.AttackCount");
                }
                if (skills[i].AttackCount > skills[i].AttackCountMax)
                {
                    throw new System.Exception("Validate Error CardSkillStructure.AttackCount compare with CardSkillStructure.AttackCountMax");
                }
            }
        }
    }
}

/*
 * Base test case that resets shared game state before each test and builds fixture structures with
 * fixed values. SetUp changes fields on the Singleton<G> instance. The Get methods each return a
 * new object, so a test can change one without touching another.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SharpUnit;
using C;
using Models;
using Utility;

public class TestBase : TestCase {

    /// <summary>
    /// Runs before each test. NextCheckDt is pushed ten days past now, so a test started at noon
    /// gets noon ten days later.
    /// </summary>
    public override void SetUp() {
        Singleton<G>.Instance.ShouldInit = false;

        TimeSpan timeSpan = TimeSpan.FromDays(10);
        Singleton<G>.Instance.NextCheckDt = DateTime.Now + timeSpan;
    }

    /// <summary>
    /// Four deck keys and five position keys, with the default deck and the leader position both
    /// set to key "1".
    /// </summary>
    public DeckTypeStructure GetDeckType() {
        DeckTypeStructure st = new DeckTypeStructure {
            Id = "attack",
            Name = "攻撃デッキ",
            DeckKeys = new List<string>{ "1", "2", "3", "4" },
            DefaultLeaderPosKey = "1",
            DefaultDeckKey = "1",
            DeckPosKeys = new List<string>{ "1", "2", "3", "4", "5" }
        };
        return st;
    }

    /// <summary>
    /// Only the Id depends on level: level 7 yields Id "7", and every other field is the same for
    /// all levels.
    /// </summary>
    public UserLevelTableStructure GetUserLevelTable(int level) {
        string id = level.ToString();
        UserLevelTableStructure st = new UserLevelTableStructure {
            Id = id,
            Keiken = 100,
            MaxFriendCount = 10,
            DeckPt = 10,
            MaxQuestPt = 10
        };
        return st;
    }

    /// <summary>
    /// As above, the level becomes the Id, and each rank gets a Keiken of 10.
    /// </summary>
    public UserCardLevelTableStructure GetUserCardLevelTable(int level) {
        string id = level.ToString();
        UserCardLevelTableStructure st = new UserCardLevelTableStructure {
            Id = id,
            Rank1Keiken = 10,
            Rank2Keiken = 10,
            Rank3Keiken = 10,
            Rank4Keiken = 10,
            Rank5Keiken = 10,
        };
        return st;
    }

    public CardStructure GetCard(string id) {
        CardStructure st = new CardStructure {
            Id = id,
            Name = id,
        };
        return st;
    }

    /// <summary>
    /// A fresh user card for cardId at level 1, with no Keiken, no limit breaks and an empty skill
    /// list.
    /// </summary>
    public UserCardStructure GetUcard(string id, string cardId) {
        UserCardStructure st = new UserCardStructure {
            Id = id,
            CardId = cardId,
            Keiken = 0,
            Level = 1,
            LimitBreakCount = 0,
            Uskills = new List<UserCardSkillStructure>(),
        };
        return st;
    }

    public StoryStructure GetStory(string id) {
        StoryStructure st = new StoryStructure {
            Id = id,
            SortKey = 1,
            KlassName = string.Empty,
            StoryName = string.Empty
        };
        return st;
    }

    public QuestStructure GetQuest(string id, string name) {
        QuestStructure st = new QuestStructure {
            Id = id,
            Name = name,
        };
        return st;
    }



}

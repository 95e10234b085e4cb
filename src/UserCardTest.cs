/*
 * Sets up one card with a power range of 1000 to 2000 and a max level of 10, and a user who holds
 * one user card of it. The test then checks that Power rises with Level, stays at or above
 * PowerMin at level 1, and reaches at least PowerMax at MaxLevel.
 */
using UnityEngine;
using SharpUnit;
using Models;
using Utility;
using System.Collections.Generic;


public class UserCardTest : TestBase
{

    public UserCardTest()
    {
    }

    public override void SetUp()
    {
        MelleTorataRootStructure root = new MelleTorataRootStructure();

        root.DeckTypes = new List<DeckTypeStructure> ();
        root.DeckTypes.Add(GetDeckType());

        root.Cards = new System.Collections.Generic.List<CardStructure>();
        root.Cards.Add(GetCard("0001"));
        root.Cards[0].PowerMin = 1000;
        root.Cards[0].PowerMax = 2000;
        root.Cards[0].MaxLevel = 10;

        // An empty attribute list keeps the collection non-null for anything that reads it.
        root.CardAttributes = new List<CardAttributeStructure>();

        Singleton<G>.Instance.Data.St = root;


        UserStructure user = new UserStructure();

        user.Level = 1;
        // Empty collections are assigned so the user has no null lists or dictionaries.
        user.CompleteCardIds = new List<string>();
        user.CompleteCardIdLevel = new Dictionary<string, int>();
        user.UQuests = new List<UserQuestStructure>();

        user.Ucards = new List<UserCardStructure>();
        user.Ucards.Add(GetUcard("1", "0001"));

        Singleton<G>.Instance.User.St = user;

    }

    public override void TearDown()
    {

    }

    [UnitTest]
    public void testUpdateParam()
    {
        var user = Singleton<G>.Instance.User.St;

        UserCardStructure ucard = user.GetUcard ("1");

        int prePower = ucard.Power;//0init
        ucard.Level++;//1up

        Logger.Log ("before power :" + prePower.ToString());
        int nowPower = ucard.Power;
        Logger.Log ("after power : " + nowPower.ToString());

        // Raising Level by one must raise Power, so Power reflects the current Level when it is
        // read.
        Assert.Equal(prePower < nowPower,true);
        // The starting power must fall inside the card's range, from 1000 up to but not including
        // 2000.
        Assert.Equal(prePower >= Singleton<G>.Instance.Data.St.Cards[0].PowerMin,true);
        Assert.Equal(prePower < Singleton<G>.Instance.Data.St.Cards[0].PowerMax,true);

        ucard.Level = 1;
        Assert.Equal(ucard.Power >= Singleton<G>.Instance.Data.St.Cards[0].PowerMin,true);
        ucard.Level = (int)Singleton<G>.Instance.Data.St.Cards[0].MaxLevel;
        // At level 10 the power must be at least 2000.
        Assert.Equal(ucard.Power >= Singleton<G>.Instance.Data.St.Cards[0].PowerMax,true);

    }

}

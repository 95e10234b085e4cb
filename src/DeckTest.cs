/*
 * Sets up three cards and a user who holds one user card of each, plus four decks with five empty
 * slots each and leader slot "1". A deck is then taken through leader changes, setting and
 * unsetting a slot, and a reset, with the card count checked after each step. SetUp runs the base
 * setup before SetupDecks.
 */
using Models;
using SharpUnit;
using Utility;

public class DeckTest : TestBase
{
    public void SetupDecks()
    {
        MelleTorataRootStructure root = new MelleTorataRootStructure();

        root.DeckTypes = new System.Collections.Generic.List<DeckTypeStructure>();
        root.DeckTypes.Add(GetDeckType());

        root.Cards = new System.Collections.Generic.List<CardStructure>();
        root.Cards.Add(GetCard("0001"));
        root.Cards.Add(GetCard("0002"));
        root.Cards.Add(GetCard("0003"));

        root.UserLevelTables = new System.Collections.Generic.List<UserLevelTableStructure>();
        root.UserLevelTables.Add(GetUserLevelTable(1));

        Singleton<G>.Instance.Data.St = root;

        UserStructure user = new UserStructure();

        user.Level = 1;

        user.Ucards = new System.Collections.Generic.List<UserCardStructure>();
        user.Ucards.Add(GetUcard("1", "0001"));
        user.Ucards.Add(GetUcard("2", "0002"));
        user.Ucards.Add(GetUcard("3", "0003"));

        user.Decks = new System.Collections.Generic.List<UserBattleDeckStructure>();
        // Deck ids are "1" to "4", and every deck uses slot "1" for its leader.
        for (int i = 1; i <= 4; i++) 
        {
            var deck = new UserBattleDeckStructure();
            deck.Id = i.ToString();
            deck.LeaderPosKey = "1";

            deck.DeckData = new System.Collections.Generic.Dictionary<string, string>();

            for (int j = 1; j <= 5; j++)
            {
                var key = j.ToString();
                // All five slots, keyed "1" to "5", start empty with null values.
                deck.DeckData[key] = null;
            }

            user.Decks.Add(deck);
        }

        Singleton<G>.Instance.User.St = user;
    }

    public override void SetUp() 
    {
        base.SetUp();
        SetupDecks();
    }

    public override void TearDown()
    {

    }

    [SharpUnit.UnitTest]
    public void TestDeckUpdate()
    {
        UserStructure user = Singleton<G>.Instance.User.St;
        // The deck returned here must report IsCurrent as true, as checked below.
        UserBattleDeckStructure deck = user.GetCurrentDeck();

        var ucard1 = user.GetUcard("1");

        // The asserts require the deck's leader to match the user's LeaderUcard and the deck to
        // hold exactly one card.
        deck.SetLeaderUcard(ucard1);

        Logger.Log("deckLeader : " + deck.LeaderUcard.Id);

        Assert.Equal(deck.LeaderUcard.Id, user.LeaderUcard.Id);
        Assert.Equal(deck.UcardCount, 1);
        Assert.Equal(deck.IsCurrent, true);

        var ucard2 = user.GetUcard("2");

        // Replacing the leader keeps the count at 1, so the old leader is swapped out rather than
        // added to.
        deck.SetLeaderUcard(ucard2);

        Logger.Log("deckLeader Changed To : " + deck.LeaderUcard.Id);

        Assert.Equal(deck.LeaderUcard.Id, user.LeaderUcard.Id);
        Assert.Equal(deck.UcardCount, 1);

        var ucard3 = user.GetUcard("3");

        // Card 3 in slot "2" brings the count to 2, and GetUcardPosKey must find it in slot "2".
        deck.SetUcard("2", ucard3);
        Assert.Equal(deck.UcardCount == 2, true);
        Assert.Equal(deck.GetUcardPosKey(ucard3) == "2", true);

        deck.UnsetUcard("2");
        Assert.Equal(deck.UcardCount == 1, true);

        // The count stays at 1 after a reset, so the leader is expected to remain.
        deck.ResetUcards();
        Assert.Equal(deck.UcardCount == 1, true);

        Logger.Log("deck.LeaderPosKey : " + deck.LeaderPosKey);
    }
}

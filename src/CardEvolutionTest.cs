/*
 * Builds in-memory master data with one evolution recipe (target 0002, two copies of material
 * 0003, 100 gold) and a user who owns only cards 0001 and 0002. It then checks whether the
 * material requirement is met and which evolution role each card reports. SetUp runs the base
 * setup before installing this data into Singleton<G>.Instance, which the lookups under test are
 * expected to read.
 */
using Models;
using SharpUnit;
using Utility;

public class CardEvolutionTest : TestBase 
{
    public void SetupCardEvolution() 
    {
        MelleTorataRootStructure root = new MelleTorataRootStructure();

        // All three cards are registered so that CardStructure.Get can answer for each of them.
        root.CardEvolutions = new System.Collections.Generic.List<CardEvolutionStructure>();
        root.CardEvolutions.Add(GetSampleCardEvolution());

        root.Cards = new System.Collections.Generic.List<CardStructure>();
        root.Cards.Add(GetCard("0001"));
        root.Cards.Add(GetCard("0002"));
        root.Cards.Add(GetCard("0003"));

        root.UserLevelTables = new System.Collections.Generic.List<UserLevelTableStructure>();
        root.UserLevelTables.Add(GetUserLevelTable(1));

        // Replaces the whole master data root, so any earlier data is dropped.
        Singleton<G>.Instance.Data.St = root;

        UserStructure user = new UserStructure();

        user.Level = 1;
        // Gold 0 is below the recipe's 100; TestCardEvolution never checks gold.
        user.Gold = 0;

        user.Ucards = new System.Collections.Generic.List<UserCardStructure>();
        user.Ucards.Add(GetUcard("1", "0001"));
        user.Ucards.Add(GetUcard("2", "0002"));

        Singleton<G>.Instance.User.St = user;
    }

    public override void SetUp() 
    {
        base.SetUp();
        SetupCardEvolution();
    }

    public override void TearDown() 
    {

    }

    public CardEvolutionStructure GetSampleCardEvolution() 
    {
        // MaterialCardIds and MaterialCardNums are parallel lists, so material 0003 is needed
        // twice.
        return new CardEvolutionStructure {
            Id = "0001",
            CardId = "0002",
            UseGold = 100,
            MaterialCardIds = new System.Collections.Generic.List<string> {
                "0003"
            },
            MaterialCardNums = new System.Collections.Generic.List<int> {
                2
            }
        };
    }

    [SharpUnit.UnitTest]
    public void TestCardEvolution() 
    {
        UserStructure user              = Singleton<G>.Instance.User.St;
        CardEvolutionStructure evolve   = CardEvolutionStructure.Get("0001");

        // The user has no 0003 card yet, so the requirement fails.
        Assert.Equal(evolve.HaveAllMaterialCards(user), false);

        // Two 0003 cards now meet the count of 2 that the recipe asks for.
        user.Ucards.Add(GetUcard("3", "0003"));
        user.Ucards.Add(GetUcard("4", "0003"));

        Assert.Equal(evolve.HaveAllMaterialCards(user), true);

        // The asserts expect 0001 to be only the base, 0002 only the target and 0003 only the
        // material.
        Assert.Equal(CardStructure.Get("0001").IsEvBase, true);
        Assert.Equal(CardStructure.Get("0001").IsEvTarget, false);
        Assert.Equal(CardStructure.Get("0001").IsEvMaterial, false);

        Assert.Equal(CardStructure.Get("0002").IsEvTarget, true);
        Assert.Equal(CardStructure.Get("0002").IsEvBase, false);
        Assert.Equal(CardStructure.Get("0002").IsEvMaterial, false);

        Assert.Equal(CardStructure.Get("0003").IsEvMaterial, true);
        Assert.Equal(CardStructure.Get("0003").IsEvTarget, false);
        Assert.Equal(CardStructure.Get("0003").IsEvBase, false);  
    }
}

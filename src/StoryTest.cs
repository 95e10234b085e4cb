/*
 * Installs master data with one quest and one story that share the id "main1", then checks that
 * the story's Quest property resolves to that quest by comparing id and name. SetUp runs the base
 * setup first; TearDown does nothing.
 */
using System.Collections.Generic;
using SharpUnit;
using Models;
using Utility;

public class StoryTest : TestBase 
{
    public StoryTest () {}

    public override void SetUp () 
    {
        base.SetUp ();
        StoryPropertyQuestSetUp ();
    }

    public override void TearDown () 
    {

    }

    public void StoryPropertyQuestSetUp () 
    {

        MelleTorataRootStructure root = new MelleTorataRootStructure();

        root.Quests = new System.Collections.Generic.List<QuestStructure> ();
        root.Stories = new System.Collections.Generic.List<StoryStructure> ();

        // The quest name "aaaaa" is the value the story's Quest.Name must match.
        root.Quests.Add(GetQuest ("main1","aaaaa"));
        root.Stories.Add(GetStory ("main1"));

        Singleton<G>.Instance.Data.St = root;
    }

    [UnitTest]
    public void TestStoryPropertyQuest()
    {

        QuestStructure quest = QuestStructure.Get ("main1");
        StoryStructure story = StoryStructure.Get ("main1");
        
        Assert.Equal (quest.Id == story.Quest.Id, true);
        Assert.Equal (quest.Name == story.Quest.Name, true);
    }

}

namespace C.TutorialV2
{
	/// <summary>
	/// One tutorial step: the scene it runs in and what it plays there. In the "Story" scene the
	/// step name is the story id that the story scene plays; in any other scene it names the class
	/// under C.TutorialV2.StoryScript that runs over that scene.
	/// </summary>
	public class Step
	{
		public int Index { get; private set; }
		public string SceneName { get; private set; }
		public string StepName { get; private set; }

		public Step(int index, string sceneName, string stepName)
		{
			Index = index;
			SceneName = sceneName;
			StepName = stepName;
		}

		public bool IsStoryScene {
			get { return SceneName == "Story"; }
		}

		public bool IsOverlayStoryScene {
			get { return !IsStoryScene; }
		}

		public string StoryStId {
			get { return IsStoryScene ? StepName : string.Empty; }
		}

		public string StoryScriptName {
			get { return IsOverlayStoryScene ? StepName : string.Empty; }
		}
	}
}

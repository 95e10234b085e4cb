namespace Models
{
    /// <summary>
    /// One line of a story script: a Command with its character, images, position, text and
    /// the arguments in Act.
    /// </summary>
    public class StoryScriptStructure : BaseStructure
    {
        public string Character { get; set; }
        public string Size { get; set; }
        public string Atlas { get; set; }
        public int ViewChara { get; set; }
        public string Chara { get; set; }
        public string Face { get; set; }
        public string Position { get; set; }
        public string Text { get; set; }
        public string Command { get; set; }
        public string Act { get; set; }
        public string SelectAtlas { get; set; }
        public int SelectSize { get; set; }
        public string ChoiceFlag { get; set; }
    }
}

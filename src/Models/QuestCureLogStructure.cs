/*
 * Log type for QuestCure; it adds no fields to ApiLogBase.
 */
namespace Models
{
    public class QuestCureLogStructure : ApiLogBase
    {
    }
}

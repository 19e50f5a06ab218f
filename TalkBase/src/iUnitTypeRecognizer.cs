/*
 * Maps a unit ID to whether it denotes a user, group or org.
 */
namespace TalkBase
{
    public interface IUnitTypeRecognizer
    {       
       UnitType Recognize(string unitID);       
    }
}

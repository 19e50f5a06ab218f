/*
 * Lets a form display a given user's details at a screen point.
 */
using System.Drawing;

namespace TalkBase
{
    public interface IUserInformationForm
    {
        void SetUser(IUser user, Point location);
    
    }
     
}

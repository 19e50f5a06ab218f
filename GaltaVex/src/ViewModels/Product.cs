/*
 * A plain product holding a name. Changing Name notifies no bound view.
 */
namespace GaltaVex.ViewModels
{
    public class Product
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}

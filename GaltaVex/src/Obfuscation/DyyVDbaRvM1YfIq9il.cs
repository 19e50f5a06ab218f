// Stands for a number-indexed string table whose text is not in the project: each lookup returns its id as text.
namespace vJiGl01UUJfXfNWas3
{
    internal static class DyyVDbaRvM1YfIq9il
    {
        public static object KX0HrYNeb(int id)
        {
            return id.ToString();
        }
    }
}

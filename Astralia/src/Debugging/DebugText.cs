/*
 * Provides debug text printing calls whose bodies are empty, so Message returns whatever the
 * builder holds and no shown code ever writes to it.
 */
using System.Text;

namespace Astralia.Debugging
{
    public static class DebugText
    {
        /// <summary>
        /// Starts with a capacity of 1024 characters and is limited to a maximum of 4096.
        /// </summary>
        private static readonly StringBuilder Sb = new StringBuilder(1024, 4096);

        public static string Message { get { return Sb.ToString(); } }

        public static void Update()
        {
        }

        public static void Print<T>(T s)
        {
        }

        public static void Println<T>(T s)
        {
        }
    }
}

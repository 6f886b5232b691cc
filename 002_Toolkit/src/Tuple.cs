namespace Toolkit
{
    public class Tuple<T1, T2>
    {
        public Tuple(T1 item1, T2 item2)
        {
        }
    }
}

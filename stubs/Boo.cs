// Stand-in for the Boo runtime (Boo.Lang) that House was compiled against: Boo's List with Pop.
// (CompilerGlobalScope, which HSVColorModule carries, is .NET's own.)
namespace Boo.Lang
{
    public class List<T> : System.Collections.Generic.List<T>
    {
        // removes and returns the last item
        public T Pop()
        {
            T last = this[Count - 1];
            RemoveAt(Count - 1);
            return last;
        }
    }
}

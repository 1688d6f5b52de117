// Stand-in for the Boo runtime (Boo.Lang) that House and Counter were compiled against: Boo's List with Pop
// and RuntimeServices.op_NotMember. (CompilerGlobalScope, which HSVColorModule carries, is .NET's own.)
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

namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        public static bool op_NotMember(object value, System.Collections.IEnumerable collection)
        {
            foreach (object item in collection) if (Equals(item, value)) return false;
            return true;
        }
    }
}

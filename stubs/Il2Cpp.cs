// Stand-in for the IL2CPP runtime's managed side (Il2CppInterop and Il2CppSystem): in the game these
// are proxies of native objects, here they are plain managed objects.
using System.Collections.Generic;
using System.Linq;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppSystem
{
    public class Object : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
    }
}

namespace Il2CppSystem.Collections.Generic
{
    /// <summary>A list whose backing array grows past its count; no IEnumerable, as in IL2CPP.</summary>
    public class List<T> : Object
    {
        public T[] _items = new T[4];
        public int _size;

        public void Add(T item)
        {
            if (_size == _items.Length) System.Array.Resize(ref _items, _size * 2);
            _items[_size++] = item;
        }

        public T[] ToArray() => _items.Take(_size).ToArray();

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)ToArray()).GetEnumerator();
    }
}

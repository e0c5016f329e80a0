/*
 * Non-generic enumerator contract extended with MovePrev, ResetLast and SetCurrent, which takes an
 * object value.
 */
using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
    public interface IIterator : System.Collections.IEnumerator
    {
        bool MovePrev();
        void ResetLast();

        void SetCurrent(object value);
    }
}

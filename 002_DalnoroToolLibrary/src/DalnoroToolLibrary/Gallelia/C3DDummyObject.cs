/*
 * A typed wrapper for a native dummy object. It stores the handle as the base type and recovers it
 * with getNative. Both Dispose branches end in the base Dispose, which nulls m_native and releases
 * no native memory.
 */
using System.Runtime.ExceptionServices;

namespace DalnoRo.Framework.Gallelia
{
    public class C3DDummyObject : C3DBaseObject
    {
        internal unsafe C3DDummyObject(gallelia.C3DDummy* p_object, bool p_ownsNativeObject)
            : base((gallelia.C3DBaseObject*)p_object, p_ownsNativeObject)
        {
        }

        internal unsafe gallelia.C3DDummy* getNative()
        {
            return (gallelia.C3DDummy*)m_native;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool p_disposing)
        {
            if (p_disposing)
            {
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}

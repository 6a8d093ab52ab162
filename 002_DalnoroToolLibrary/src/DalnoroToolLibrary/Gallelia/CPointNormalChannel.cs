/*
 * Wraps a native point-normal channel on CChannel's untyped handle. It hands out the channel's
 * normal vector list and normal face list, each wrapped with ownership false. When this wrapper
 * owns the channel, Dispose(true) destroys and frees it natively. The base clears the handle in a
 * finally block even if that release throws.
 */
using System.Runtime.ExceptionServices;

namespace DalnoRo.Framework.Gallelia
{
    public class CPointNormalChannel : CChannel
    {
        private unsafe void ReleaseNativeChannel()
        {
            if (m_ownsNativeObject)
            {
                // Gets the address to free before the destructor runs, because the object must not
                // be used after CChannel_Destruct. Destroying and then freeing is C++ delete split
                // into two calls.
                void* memory = NativeMethods.CChannel_CastToVoid(m_native);
                NativeMethods.CChannel_Destruct(m_native);
                NativeMethods.OperatorDelete(memory);
            }
        }

        public unsafe C3DVectorList GetNormalVectorList()
        {
            return new C3DVectorList(NativeMethods.CPointNormalChannel_GetNormalVectorList((gallelia.CPointNormalChannel*)m_native), false);
        }

        public unsafe CNormalFaceList GetNormalFaceList()
        {
            return new CNormalFaceList(NativeMethods.CPointNormalChannel_GetNormalFaceList((gallelia.CPointNormalChannel*)m_native), false);
        }

        internal unsafe CPointNormalChannel(gallelia.CPointNormalChannel* p_channel, bool p_ownsNativeObject)
            : base((gallelia.CChannel*)p_channel, p_ownsNativeObject)
        {
        }

        internal unsafe gallelia.CPointNormalChannel* getNative()
        {
            return (gallelia.CPointNormalChannel*)m_native;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool p_disposing)
        {
            if (p_disposing)
            {
                try
                {
                    this.ReleaseNativeChannel();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}

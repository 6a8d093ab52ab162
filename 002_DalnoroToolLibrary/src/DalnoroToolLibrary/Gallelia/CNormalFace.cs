/*
 * A typed view of a native normal face over CFace's untyped handle. getNativeCNormalFace casts the
 * handle. Dispose(true) runs DestroyNative inside try with the base call in finally, so the handle
 * is cleared even if DestroyNative throws.
 */
using System.Runtime.ExceptionServices;

namespace DalnoRo.Framework.Gallelia
{
    public class CNormalFace : CFace
    {
        private void DestroyNative()
        {
        }

        internal unsafe gallelia.CNormalFace* getNativeCNormalFace()
        {
            return (gallelia.CNormalFace*)m_native;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool p_disposing)
        {
            if (p_disposing)
            {
                try
                {
                    this.DestroyNative();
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

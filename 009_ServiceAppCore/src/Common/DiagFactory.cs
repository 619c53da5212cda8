/*
 * Returns one lazily created diagnostic sequence controller for each DiagType, handing back the
 * same instance on later calls. A type not in the switch gives null, and so does an exception
 * thrown while creating a controller, after it is logged.
 */
using ServiceApp.Core.Controller;
using ServiceApp.Core.Interface;

namespace ServiceApp.Core.Common
{
    public static class DiagFactory
    {
        /// <summary>
        /// Cached for the life of the process; nothing here resets them.
        /// </summary>
        private static VSIDiagSequenceController _ObjVSI;
        private static SuperNovaDiagSequenceController _ObjSuperNova;

        public static IDiag GetInstance(DiagType handler)
        {
            try
            {
                switch (handler)
                {
                    case DiagType.VSIDIAG:
                        {
                            if (_ObjVSI == null)
                            {
                                _ObjVSI = new VSIDiagSequenceController();
                            }
                            return _ObjVSI;
                        }
                    case DiagType.SUPERNOVADIAG:
                        {
                            if (_ObjSuperNova == null)
                            {
                                _ObjSuperNova = new SuperNovaDiagSequenceController();
                            }
                            return _ObjSuperNova;
                        }
                }
            }
            catch (System.Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("ServiceModuleFactory::GetInstance, exception", ex);
            }
            return null;
        }
    }
}

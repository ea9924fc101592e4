/*
 * Loads the modules listed in a ModuleLoaderConfiguration on a background thread. For each entry
 * the assembly is loaded from its file, with a fallback to finding the class by type name, and an
 * instance is created. Factories are registered with FactoryRegistry, and named IModules are
 * initialized and kept. Only after every entry is created does it wait for all modules to be ready
 * and then reset each one. Start raises the ModuleLoader "Finished" event once loading returns,
 * whether or not it succeeded.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;

namespace Renrenia
{
    public class ModuleLoader
    {
        #region instance variables
        /// <summary>
        /// When the configuration is null, loading does nothing and reports success.
        /// </summary>
        private ModuleLoaderConfiguration m_config;
        private ArrayList m_modules = new ArrayList();
        public System.Threading.Thread m_ThreadObj;
        #endregion

        #region Public Methods
        public ModuleLoader()
        {
            m_config = ModuleLoaderConfiguration.GetConfiguration();
        }

        public ModuleLoader(ModuleLoaderConfiguration config)
        {
            m_config = config;
            if (config == null)
            {
                m_config = ModuleLoaderConfiguration.GetConfiguration();
            }
        }

        public void Start()
        {

            NoArgEventHandler ha = new NoArgEventHandler(Initialize);
            // Initialize runs on a thread-pool thread through the delegate's BeginInvoke, so Start
            // returns before any module loads.
            ha.BeginInvoke(
                    new AsyncCallback(StartAsyncCallback), this);
        }

        private void StartAsyncCallback(IAsyncResult ar)
        {
            // Raised after Initialize returns, including when LoadModules logged a failure and
            // returned false.
            ALRATO.EventBus.GetObject("ModuleLoader")
              .Event("Finished")
              .Raise(this, null);
        }

        public void Stop()
        {
            // Terminate runs asynchronously with no callback, so the caller gets no signal when
            // the modules have stopped.
            NoArgEventHandler ha = new NoArgEventHandler(Terminate);
            ha.BeginInvoke(
                    null, this);
        }
        #endregion
        /// <summary>
        /// A module is only named, awaited and reset when the created object is an IModule and a
        /// name is given; otherwise null is returned, even if an object was created.
        /// </summary>
        public IModule CreateModule(string DllName, string ClassName, string ModuleName)
        {

            object tempVar = CreateModule(DllName, ClassName);
            IModule retVal = null;
            if ((tempVar is IModule) && ModuleName != null)
            {
                retVal = tempVar as IModule;
                retVal.Init(ModuleName);
                retVal.Ready.WaitOne();
                retVal.Reset();
            }
            return retVal;

        }
        #region private functions

        /// <summary>
        /// Only the named IModules kept by LoadModules are terminated, each with 3000; registered
        /// factories are not included.
        /// </summary>
        public void Terminate()
        {
            foreach (IModule Module in m_modules)
            {
                (Module).Terminate(3000);
            }
        }
        public void UnSubscribe()
        {
            foreach (IModule Module in m_modules)
            {
                (Module).UnSubscribe();
            }
        }


        private void Initialize()
        {
            LoadModules();
        }

        private bool LoadModules()
        {
            if (m_config != null)
            {
                IModule module = null;
                object dmod = null;
                try
                {
                    foreach (ModuleLoaderConfiguration.ModuleInfo mod in m_config.Modules)
                    {
                        // Try to load the module into memory.
                        dmod = CreateModule(mod.AssemblyFile, mod.ClassName);
                        if (dmod != null)
                        {

                            // An object that is both an IFactory and an IModule is only registered
                            // as a factory and is never initialized.
                            if (dmod is IFactory)
                            {
                                FactoryRegistry.RegisterFactory(dmod as IFactory);
                            }
                            else
                                if (dmod is IModule)
                                {
                                    // If the entry has no Properties collection, the
                                    // null-conditional yields a null name.
                                    string name = (string)mod.Properties?["name"];
                                    // An IModule with no "name" property is created but dropped.
                                    if (name != null)
                                    {
                                        module = dmod as IModule;
                                        module.Init(name);
                                        // Add it to the list.
                                        m_modules.Add(dmod);
                                    }
                                }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception here stops the remaining entries and skips the ready and reset
                    // passes; modules already added stay in m_modules, so Terminate still reaches
                    // them.
                    ALRATO.EventBus.Log("Fatal", "ModuleLoader", "Unable to load the modules", e);
                    return false;
                }


                // All modules are awaited before any is reset, so no module's Reset runs while
                // another is still starting. WaitOne has no timeout, so a module that never
                // signals blocks the loader and the Finished event.
                foreach (IModule Module in m_modules)
                {
                    Module.Ready.WaitOne();
                }
                foreach (IModule Module in m_modules)
                {
                    Module.Reset();
                }
            }
            return true;
        }

        private object CreateModule(string assemblyFile, string className)
        {
            Assembly dllBase = null;
            try
            {
                // Any load failure, such as a missing file or bad image, is ignored and handled by
                // the type-name fallback below.
                AssemblyName name = AssemblyName.GetAssemblyName(assemblyFile);
                dllBase = Assembly.Load(name);
            }
            catch
            {//just ignore
            }


            if (dllBase == null)
            {

                try
                {
                    // try find the class in the Application domain and its assemblies.
                    Type oType = Type.GetType(className);
                    // If the type is not found, Type.GetType returns null and this access throws,
                    // which the catch turns into a null assembly.
                    dllBase = oType.Assembly;
                }
                catch
                {
                    dllBase = null;
                }
            }
            if (dllBase != null)
            {

                try
                {
                    // Assembly.CreateInstance returns null when the class is not in that assembly;
                    // an exception from the constructor is logged as fatal.
                    object o = dllBase.CreateInstance(className);
                    return o;
                }
                catch (Exception e)
                {
                    ALRATO.EventBus.Log("Fatal", className, "Unable to create the module", e);
                }
            }

            // Reached when neither the assembly file nor the type name located the class, or when
            // creation threw.
            return null;
        }

        #endregion
    }
}

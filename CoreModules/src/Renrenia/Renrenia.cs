using System;
using System.Threading;
using ALRATO;

namespace Renrenia
{
    /// <summary>
    /// IModule Interface.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Called before waiting on Ready, as NetworkHandlerFactory does.
        /// </summary>
        void Init(string name);
        void Reset();
        ManualResetEvent Ready { get; }
        void UnSubscribe();
        void Terminate(int timeout);
    }

    /// <summary>
    /// Cross thread interface
    /// </summary>
    internal interface ICrossThread
    {
        /// <summary>
        /// Runs the method with the given arguments across threads.
        /// </summary>
        void Dispatch(Delegate method, params object[] args);
    }

    /// <summary>
    /// Event handler delegate without arguments.
    /// </summary>
    public delegate void NoArgEventHandler();

    /// <summary>
    /// IFactory interface
    /// </summary>
    public interface IFactory
    {
        object GetObject(object[] args);
        string Name { get; }
    }
}

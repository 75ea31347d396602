/*
 * Defines the serializable application records and the observer contracts that carry them;
 * IApplicationListObserverDelegate takes arrays of these structs in its two methods.
 */
using System;
using System.Runtime.Serialization;

namespace alvoLin
{
    /// <summary>
    /// Only fields marked DataMember are serialized, and the data contract serializer does not run
    /// the constructor below.
    /// </summary>
    [DataContract()]
    public struct AvailableApplication
    {
        [DataMember()]
        public string name;

        [DataMember()]
        public string processName;

        [DataMember()]
        public string directoryTarget;

        public AvailableApplication(string nameIn, string processNameIn, string directoryTargetIn)
        {
            this.name = nameIn;
            this.processName = processNameIn;
            this.directoryTarget = directoryTargetIn;
        }
    }


    /// <summary>
    /// Data contract for an application running on this machine, sent to the remote side.
    /// </summary>
    [DataContract()]
    public struct ActiveApplication
    {
        /// <summary>
        /// This struct has no constructor, so a default instance has both fields null until they
        /// are set.
        /// </summary>
        [DataMember()]
        public string name;

        [DataMember()]
        public string processName;
    }

    public interface IApplicationListObserver
    {
        void RunProgram(String program);
        void setDelegate(IApplicationListObserverDelegate del);
        void ForceAvailableUpdate(String jid);
    }

    public interface IApplicationListObserverDelegate
    {
        void SendAppList(AvailableApplication[] appList);
        void SendActiveAppList(ActiveApplication[] activeAppList);
    }   
}

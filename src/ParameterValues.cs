/*
 * Two small data holders: AceParamArguments fixes a parameter's group id, path and id at
 * construction, and ParameterChangedEventArgs carries the id of a changed parameter to event
 * handlers.
 */
using System;
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
    public class AceParamArguments
    {
        public AceParamArguments(string paramGroupId, string paramPath, string paramId)
        {
            this.GroupId = paramGroupId;
            this.Path = paramPath;
            this.Id = paramId;
        }

        public string GroupId { get; private set; }
        public string Path { get; private set; }
        public string Id { get; private set; }
    }

    public class ParameterChangedEventArgs : EventArgs
    {
        public ParameterChangedEventArgs(string changedParameterId)
        {
            this.ChangedParameterId = changedParameterId;
        }

        public readonly string ChangedParameterId;
    }
}

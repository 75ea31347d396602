/*
 * Contract for advertising services with TXT records and for stopping one service type or all of
 * them.
 */
using System.Collections.Generic;

namespace alvoLin
{
    public interface IServicePublisher
    {
        bool isPublishing(ServiceType st);
        void StopPublishing(ServiceType st);
        void StopPublishingAll();
        void StartPublishing(Service aService, Dictionary<string, string> txtRecords);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

using Mono.Zeroconf;

namespace alvoLin
{
    public class ServicePublisher : IServicePublisher
    {
        private ILogger _loggerDelegate;

        #region Public Functions
        public bool isPublishing(ServiceType st)
        {
            return isPublishing_.ContainsKey(st) && isPublishing_[st];
        }
        #endregion
        #region Protected Instance Variables
        protected Dictionary<ServiceType, bool> isPublishing_ = new Dictionary<ServiceType,bool>();
        protected Dictionary<ServiceType, RegisterService> zeroConfServices_ = new Dictionary<ServiceType,RegisterService>();
        protected Dictionary<ServiceType, Service> services_ = new Dictionary<ServiceType,Service>();
        #endregion

        #region Constructors
        public ServicePublisher(ILogger logger)
        {
            _loggerDelegate = logger;
        }
        #endregion

        #region Public methods

        public void StopPublishing(ServiceType st)
        {
            if (zeroConfServices_.ContainsKey(st))
            {
                RegisterService rs = zeroConfServices_[st];
                zeroConfServices_.Remove(st);
                rs.Dispose();
                
                if( isPublishing_.ContainsKey(st) )
                    isPublishing_[st] = false;
                
            }
            
        }

        public void StopPublishingAll()
        {
            List<ServiceType> toStop = new List<ServiceType>();
            foreach (KeyValuePair<ServiceType, RegisterService> entry in zeroConfServices_)
            {
                toStop.Add(entry.Key);
            }
            foreach (ServiceType st in toStop)
            {
                StopPublishing(st);
            }
        }

        public void StartPublishing(Service aService, Dictionary<String, String> txtRecords)
        {
            // Try to clear published service if exist
            StopPublishing(aService.serviceType);


            try
            {
                RegisterService rService = new RegisterService();

                rService.Name = Environment.MachineName;
                rService.UPort = (ushort)aService.port;
                rService.RegType = aService.bonjourServiceName;
                rService.ReplyDomain = "local.";

                // Text Records
                if (txtRecords != null)
                {
                    TxtRecord trec = new TxtRecord();
                    foreach (KeyValuePair<String, String> record in txtRecords)
                    {
                        trec.Add(record.Key, record.Value);
                    }
                    rService.TxtRecord = trec;
                }
                rService.Register(); // registers the service
                zeroConfServices_[aService.serviceType] = rService;
                    isPublishing_[aService.serviceType] = true;
            }
            catch (Exception e)
            {
                if (e.Message.Contains("dnssd"))
                {
                    _loggerDelegate.Log("Bonjour not found.\r\n\r\nPlease install the latest verion of iTunes.");
                } else
                {
                    _loggerDelegate.Log("Error with Bonjour: " + e.Message);
                }
                StopPublishing(aService.serviceType);
            }    
        }
        #endregion
    }
}

/*
 * Holds one zone of a service: its id, the id of the service that owns it, a name marked with
 * AssertName, and the list of region bindings attached to it.
 */
using DaltaNia.Utils;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DaltaNia.Data
{
    public class ServiceZone
    {
        public ServiceZone(int id, int serviceId, string name, List<ServiceZoneBinding> regions)
        {
            Id = id;
            ServiceId = serviceId;
            Name = name;
            Regions = regions;
        }

        public int Id { get; set; }
        public int ServiceId { get; set; }
        [AssertName]
        public string Name { get; set; }
        public List<ServiceZoneBinding> Regions { get; set; }
    }

}

using System;
using System.Collections.Generic;

namespace Application.Dtos
{
    /// <summary>
    /// A vehicle ownership record received from FRSC; mapped to and from FRSCVehicleOwnership.
    /// </summary>
    public class VehicleOwnershipRequestDto
    {
        public string CustomerName { get; set; }
        public string CustomerPhoneNumber { get; set; }
        public decimal Amount { get; set; }
        public string Reference { get; set; }
        public string ServiceName { get; set; }
        public string PlateNumber { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleCategory { get; set; }
        public string VehicleType { get; set; }
        public DateTime ServiceDate { get; set; }
        public string CustomerAddress { get; set; }
        public string Center { get; set; }
    }

    /// <summary>
    /// Outcome for one received vehicle ownership record.
    /// </summary>
    public class CreateVehicleOwnershipResponse
    {
        public string Reference { get; set; }
        public string PlateNumber { get; set; }
        public bool Status { get; set; }
        public string StatusMessage { get; set; }
    }

    /// <summary>
    /// Vehicle ownership records not yet downloaded, with the table's total count.
    /// </summary>
    public class FRSCVehicleOwnershipDto
    {
        public long? TotalCount { get; set; }
        public List<FRSCVehicleOwnershipPulled> FRSCVehicleOwnershipPulledDetails { get; set; }
    }

    /// <summary>
    /// A vehicle ownership record as pulled by PDMS.
    /// </summary>
    public class FRSCVehicleOwnershipPulled
    {
        public string CustomerName { get; set; }
        public string CustomerPhoneNumber { get; set; }
        public decimal Amount { get; set; }
        public string Reference { get; set; }
        public string ServiceName { get; set; }
        public string PlateNumber { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleCategory { get; set; }
        public string VehicleType { get; set; }
        public DateTime ServiceDate { get; set; }
        public string CustomerAddress { get; set; }
        public string Center { get; set; }
        public DateTime ReceivedOn { get; set; }
        public bool IsDownloadedToPDMS { get; set; }
    }
}

/*
 * Registers AutoMapper maps between domain entities and DTOs. Maps marked ReverseMap work in both
 * directions. The agency, revenue and bank branch maps are one-way, so mapping those DTOs back to
 * entities has no map in this profile. RoadTaxesRecord and RoadTaxesTransactionDetails each map to
 * two DTO types, and CollectionRevenue maps to two as well.
 */
using Application.Dtos;
using AutoMapper;
using Domain.Entities;

namespace Application.Mappings
{
    public class GeneralProfile : Profile
    {
        public GeneralProfile()
        {
            CreateMap<RoadTaxesRecord, CollectionRoadTaxesReportsDto>().ReverseMap();
            CreateMap<RoadTaxesRevenue, RoadTaxesDto>().ReverseMap();
            CreateMap<RoadTaxesRecord, RoadTaxesDto>().ReverseMap();
            CreateMap<RoadTaxesTransactionDetails, RoadTaxesTransactionDetailsDto>().ReverseMap();
            CreateMap<RoadTaxesTransactionDetails, RoadTaxesTransactionsDetailDto>().ReverseMap();
            CreateMap<CollectionAgency, CollectionAgencyDto>();
            CreateMap<CollectionRevenue, CollectionRevenueDto>();
            CreateMap<CollectionRevenue, CollectionRevenuePaymentsDto>();
            CreateMap<CollectionBankBranch, CollectionBankBranchDto>();
            CreateMap<CollectionReport, CollectionReportsDto>().ReverseMap();
            CreateMap<CollectionSplittedReport, CollectionSplittedReportDto>().ReverseMap();
            CreateMap<tblCollectionReport, TblCollectionReportDto>().ReverseMap();
            CreateMap<FRSCVehicleOwnership, VehicleOwnershipRequestDto>().ReverseMap();
        }
    }
}

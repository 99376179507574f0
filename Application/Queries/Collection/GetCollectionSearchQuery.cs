/*
 * Holds the filters of a collection search sent through MediatR. IRequestWrapper makes its handler
 * reply with a Response holding a list of CollectionSearchResponseDto.
 */
using System;
using System.Collections.Generic;
using Application.Dtos;
using Application.Wrappers;

namespace Application.Queries.Collection
{
    public class GetCollectionSearchQuery : IRequestWrapper<List<CollectionSearchResponseDto>>
    {
        public string PayerName { get; set; }
        /// <summary>
        /// Both dates are non-nullable, so an unset date arrives as DateTime.MinValue.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Comma-separated revenue codes.
        /// </summary>
        public string RevenueCodes { get; set; }
        public string CollectionTypeRevenueCode { get; set; }
        public string RevenueHeadCode { get; set; }
        public string RevenueSubHeadCode { get; set; }
    }
}

using DevExtreme.AspNet.Data;
using Microsoft.AspNetCore.Mvc;

namespace Infrastructure.Shared.Helpers
{
    /// <summary>
    /// Grid load options, bound from the request by DataSourceLoadOptionsBinder.
    /// </summary>
    [ModelBinder(BinderType = typeof(DataSourceLoadOptionsBinder))]
    public class DataSourceLoadOptions : DataSourceLoadOptionsBase
    {
    }
}

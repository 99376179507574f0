/*
 * Builds DevExtreme's DataSourceLoadOptions for an action parameter from request values.
 */
using DevExtreme.AspNet.Data;
using DevExtreme.AspNet.Data.Helpers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.Linq;
using System.Threading.Tasks;

namespace Infrastructure.Shared.Helpers
{
    public class DataSourceLoadOptionsBinder : IModelBinder
    {
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var dataSourceLoadOptions = new DataSourceLoadOptions();

            // A missing key yields null through FirstOrDefault. Binding always reports success,
            // even when the request carries none of the keys.
            DataSourceLoadOptionsParser.Parse(dataSourceLoadOptions, key =>
                bindingContext.ValueProvider.GetValue(key).FirstOrDefault()
            );

            bindingContext.Result = ModelBindingResult.Success(dataSourceLoadOptions);
            return Task.CompletedTask;
        }
    }
}

/*
 * Declares the asynchronous contract for reading, saving and removing BoxNow shipping zones,
 * including lookups and upserts by country id and a yes-or-no check for a nullable shipping
 * address id.
 */
using Nop.Plugin.Shipping.BoxNow.Domain;

namespace Nop.Plugin.Shipping.BoxNow.Services;

public interface IShippingZoneService
{
    Task<IList<BoxNowShippingZone>> GetAllAsync();

    Task<BoxNowShippingZone> GetByIdAsync(int id);
    
    Task<BoxNowShippingZone> GetByCountryAsync(int countryId);

    Task InsertAsync(BoxNowShippingZone entity);

    Task UpdateAsync(BoxNowShippingZone entity);

    Task DeleteAsync(BoxNowShippingZone entity);
    
    Task UpsertByCountryAsync(BoxNowShippingZone entity);
    
    Task<bool> IsCodPaymentEnabledForShippingAddressAsync(int? shippingAddressId);
}

using Nop.Plugin.Shipping.BoxNow.Domain;

namespace Nop.Plugin.Shipping.BoxNow.Services;

public interface IShippingZoneService
{
    System.Threading.Tasks.Task<System.Collections.Generic.IList<BoxNowShippingZone>> GetAllAsync();

    System.Threading.Tasks.Task<BoxNowShippingZone> GetByIdAsync(int id);
    
    System.Threading.Tasks.Task<BoxNowShippingZone> GetByCountryAsync(int countryId);

    System.Threading.Tasks.Task InsertAsync(BoxNowShippingZone entity);

    System.Threading.Tasks.Task UpdateAsync(BoxNowShippingZone entity);

    System.Threading.Tasks.Task DeleteAsync(BoxNowShippingZone entity);
    
    /// <summary>
    /// Matches an existing zone by country rather than by id.
    /// </summary>
    System.Threading.Tasks.Task UpsertByCountryAsync(BoxNowShippingZone entity);
    
    /// <summary>
    /// The address id is nullable, so callers may pass null when no shipping address is known; how
    /// that case is answered is left to the implementation.
    /// </summary>
    System.Threading.Tasks.Task<bool> IsCodPaymentEnabledForShippingAddressAsync(int? shippingAddressId);
}

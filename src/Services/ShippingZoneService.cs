using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Domain;
using Nop.Core.Domain.Common;
using Nop.Data;
using Nop.Plugin.Shipping.BoxNow.Domain;
using Nop.Services.Common;

namespace Nop.Plugin.Shipping.BoxNow.Services
{
    /// <summary>
    /// Shipping zone service implementation
    /// </summary>
    public class ShippingZoneService : IShippingZoneService
    {
        #region Fields

        private readonly IRepository<BoxNowShippingZone> _shippingZoneRepository;
        private readonly IAddressService _addressService;

        #endregion

        #region Ctor

        public ShippingZoneService(IRepository<BoxNowShippingZone> shippingZoneRepository,
            IAddressService addressService)
        {
            _shippingZoneRepository = shippingZoneRepository;
            _addressService = addressService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets all shipping zones
        /// </summary>
        /// <returns>List of shipping zones</returns>
        public async Task<IList<BoxNowShippingZone>> GetAllAsync()
        {
            return await _shippingZoneRepository.GetAllAsync(query =>
            {
                // Sorted by country ID, not by country name.
                return query.OrderBy(z => z.Country);
            });
        }

        /// <summary>
        /// Gets shipping zone by ID
        /// </summary>
        /// <param name="id">Zone ID</param>
        /// <returns>Shipping zone</returns>
        public async Task<BoxNowShippingZone> GetByIdAsync(int id)
        {
            return await _shippingZoneRepository.GetByIdAsync(id);
        }

        /// <summary>
        /// Gets shipping zone by country ID
        /// </summary>
        /// <param name="countryId">Country ID</param>
        /// <returns>Shipping zone</returns>
        public async Task<BoxNowShippingZone> GetByCountryAsync(int countryId)
        {
            // Nothing here stops two zones from having the same country. When that happens, the
            // one returned depends on the database's order, and null is returned when none match.
            var zones = await _shippingZoneRepository.GetAllAsync(q => q.Where(z => z.Country == countryId));
            return zones.FirstOrDefault();
        }

        /// <summary>
        /// Inserts shipping zone
        /// </summary>
        /// <param name="entity">Shipping zone</param>
        public Task InsertAsync(BoxNowShippingZone entity)
        {
            return _shippingZoneRepository.InsertAsync(entity);
        }

        /// <summary>
        /// Updates shipping zone
        /// </summary>
        /// <param name="entity">Shipping zone</param>
        public Task UpdateAsync(BoxNowShippingZone entity)
        {
            return _shippingZoneRepository.UpdateAsync(entity);
        }

        /// <summary>
        /// Deletes shipping zone
        /// </summary>
        /// <param name="entity">Shipping zone</param>
        public Task DeleteAsync(BoxNowShippingZone entity)
        {
            return _shippingZoneRepository.DeleteAsync(entity);
        }

        /// <summary>
        /// Creates or updates shipping zone by country
        /// </summary>
        /// <param name="entity">Shipping zone</param>
        public async Task UpsertByCountryAsync(BoxNowShippingZone entity)
        {
            // Zones are matched by country only, so at most one zone per country is ever changed
            // here. If several zones share a country, only the first one returned is updated.
            var existing = await GetByCountryAsync(entity.Country);
            if (existing == null)
            {
                // Set default values for new entity
                entity.Description = entity.Description ?? string.Empty;
                // Null text fields become empty strings before insert, so stored zones never hold
                // null here.
                entity.WidgetScript = entity.WidgetScript ?? string.Empty;
                await InsertAsync(entity);
            }
            else
            {
                // Update existing entity
                existing.ShippingCost = entity.ShippingCost;
                existing.FreeDeliveryThreshold = entity.FreeDeliveryThreshold;
                existing.EnableCodPayment = entity.EnableCodPayment;
                await UpdateAsync(existing);
            }
        }

        /// <summary>
        /// Checks if COD (Cash on Delivery) payment is enabled for a shipping address
        /// Returns true if no address provided, no zone found, or COD is enabled for the zone
        /// </summary>
        /// <param name="shippingAddressId">Shipping address ID</param>
        /// <returns>True if COD is enabled or cannot determine, false if COD is disabled</returns>
        public async Task<bool> IsCodPaymentEnabledForShippingAddressAsync(int? shippingAddressId)
        {
            // Every path that cannot decide returns true, so cash on delivery is refused only when
            // a matching zone has it turned off.
            try
            {
                // If no shipping address, allow COD (can't determine country)
                if (shippingAddressId == 0)
                {
                    // An ID of 0 means no shipping address was chosen, so there is no country to
                    // check.
                    return true;
                }

                // Get the shipping address
                var shippingAddress = await _addressService.GetAddressByIdAsync(shippingAddressId.GetValueOrDefault());
                // A missing address is treated like no address.
                if (shippingAddress == null)
                {
                    return true; // Can't determine, allow COD
                }

                // Get shipping zone for this country
                var shippingZone = await GetByCountryAsync(shippingAddress.CountryId.GetValueOrDefault());
                if (shippingZone == null)
                {
                    return true; // No zone configured, allow COD by default
                }

                // Return the zone's COD setting
                return shippingZone.EnableCodPayment;
            }
            catch (Exception)
            {
                // On any error, allow COD (fail-safe)
                return true;
            }
        }

        #endregion
    }
}

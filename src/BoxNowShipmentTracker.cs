using Nop.Core.Domain.Shipping;
using Nop.Plugin.Shipping.BoxNow.Services;
using Nop.Services.Shipping.Tracking;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nop.Plugin.Shipping.BoxNow
{
    /// <summary>
    /// BoxNow shipment tracker
    /// </summary>
    public class BoxNowShipmentTracker : IShipmentTracker
    {
        #region Fields

        private readonly BoxNowService _boxnowService;

        #endregion

        #region Ctor

        public BoxNowShipmentTracker(
            BoxNowService boxnowService)
        {
            _boxnowService = boxnowService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets URL for a public page to track shipment
        /// </summary>
        /// <param name="trackingNumber">Tracking number</param>
        /// <param name="shipment">Shipment (optional). Some shipping trackers could need extended data.</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the URL of a public page to track shipment
        /// </returns>
        public Task<string> GetUrlAsync(string trackingNumber, Shipment shipment = null)
        {
            // The tracking number is placed in the query string as given, without URL encoding.
            return Task.FromResult($"https://dev.boxnow.gr/?track={trackingNumber}");
        }

        /// <summary>
        /// Gets all events for a shipment
        /// </summary>
        /// <param name="trackingNumber">Tracking number</param>
        /// <param name="shipment">Shipment (optional). Some shipping trackers could need extended data.</param>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the list of shipment status events
        /// </returns>
        public async Task<IList<ShipmentStatusEvent>> GetShipmentEventsAsync(string trackingNumber, Shipment shipment = null)
        {
            // No events are ever produced: an empty tracking number and a valid one both yield an
            // empty list.
            var result = new List<ShipmentStatusEvent>();
            if (string.IsNullOrEmpty(trackingNumber))
                return result;

            return result;
        }



        #endregion
    }
}

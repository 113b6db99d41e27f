using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraLor.BLE.Events;

namespace ElraLor.BLE
{
    /// <summary>
    /// Device service interface with methods to perform on a given service.
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// Occurs when a characteristic is discovered.
        /// </summary>
        event EventHandler<CharacteristicDiscoveredEventArgs> CharacteristicDiscovered;

        /// <summary>
        /// Occurs after characteristic discovery has completed.
        /// </summary>
        event EventHandler<ServiceDiscoveredEventArgs> CharacteristicDiscoveryCompleted;

        /// <summary>
        /// Gets the service Id.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the UUID of the service.
        /// </summary>
        string Uuid { get; }

        /// <summary>
        /// States if the service is a primary service or not.
        /// </summary>
        bool IsPrimary { get; }

        /// <summary>
        /// Holds a collection of characteristics. 
        /// Must call <see cref="GetCharacteristicsNativeAsync"/> before using.
        /// </summary>
        IList<ICharacteristic> Characteristics { get; }

        /// <summary>
        /// Gets <see cref="ICharacteristic"/> asynchronously.
        /// This method is designed to be used on all platforms because internally
        /// it sets up appropriate subscriptions for CharacteristicDiscovery and CharacteristicsDiscoveryCompleted
        /// events so that all the characteristics within the service are properly populated.
        /// </summary>
        /// <returns>List of <see cref="ICharacteristic"/>.</returns>
        Task<IList<ICharacteristic>> GetCharacteristicsNativeAsync();
    }
}

// Stand-in for the shop platform's core API (Nop.Core): the base entity, the work and store
// contexts, the web helper, settings and the engine context that the plug-in calls.
using LinqToDB.Mapping;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Data;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        [PrimaryKey, Identity]
        public int Id { get; set; }
    }

    public class NopException : Exception
    {
        public NopException(string message) : base(message) { }
    }

    public interface IWebHelper
    {
        string GetStoreLocation();
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
    }

    /// <summary>
    /// The request's scheme and host with a trailing slash, else the configured store URL.
    /// </summary>
    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IConfiguration _configuration;

        public WebHelper(IHttpContextAccessor httpContextAccessor, IConfiguration configuration)
        {
            _httpContextAccessor = httpContextAccessor;
            _configuration = configuration;
        }

        public string GetStoreLocation()
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            if (request != null && request.Host.HasValue)
                return $"{request.Scheme}://{request.Host}/";
            return (_configuration["StoreUrl"] ?? "http://localhost").TrimEnd('/') + "/";
        }
    }

    /// <summary>
    /// The shop has one customer here (no sign-in): the first one stored.
    /// </summary>
    public class WorkContext : IWorkContext
    {
        private readonly IRepository<Customer> _customerRepository;

        public WorkContext(IRepository<Customer> customerRepository)
        {
            _customerRepository = customerRepository;
        }

        public async Task<Customer> GetCurrentCustomerAsync()
        {
            return (await _customerRepository.GetAllAsync(q => q.OrderBy(c => c.Id))).FirstOrDefault();
        }
    }

    /// <summary>
    /// The store whose URL has the request's host and port, else the first one stored.
    /// </summary>
    public class StoreContext : IStoreContext
    {
        private readonly IRepository<Store> _storeRepository;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public StoreContext(IRepository<Store> storeRepository, IHttpContextAccessor httpContextAccessor)
        {
            _storeRepository = storeRepository;
            _httpContextAccessor = httpContextAccessor;
        }

        public async Task<Store> GetCurrentStoreAsync()
        {
            var host = _httpContextAccessor.HttpContext?.Request.Host.Value;
            var stores = await _storeRepository.GetAllAsync(q => q.OrderBy(s => s.Id));
            return stores.FirstOrDefault(s => string.Equals(new Uri(s.Url).Authority, host, StringComparison.OrdinalIgnoreCase)) ?? stores.FirstOrDefault();
        }
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey
    {
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        int Order { get; }
    }

    /// <summary>
    /// Resolves from the current request's services, else from a scope of the host's.
    /// </summary>
    public class NopEngine
    {
        private IServiceScope _hostScope;
        private IHttpContextAccessor _httpContextAccessor;

        public void Initialize(IServiceProvider services)
        {
            _hostScope = services.CreateScope();
            _httpContextAccessor = services.GetService<IHttpContextAccessor>();
        }

        public T Resolve<T>() where T : class
        {
            var provider = _httpContextAccessor?.HttpContext?.RequestServices ?? _hostScope.ServiceProvider;
            return provider.GetRequiredService<T>();
        }
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; } = new NopEngine();
    }
}

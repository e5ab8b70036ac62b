// Stands in for the accounting program (the host): its framework attribute, the profile enums, the
// exceptions and validation results, the application with its service registry, and the Service base.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VALNEVIK.Huxley.API.Configuration
{
    public enum ProductCode
    {
        HuxlDesktop
    }

    public enum ComplianceRegion
    {
        AU,
        AUNZ,
        NZ
    }
}

namespace VALNEVIK.Huxley.BusinessLayer.Framework.Core
{
    using VALNEVIK.Huxley.API.Configuration;

    /// <summary>
    /// Marks the class that the application creates for a service interface. The profile is not
    /// checked by the stand-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterProfiledTypeAttribute : Attribute
    {
        public RegisterProfiledTypeAttribute(Type serviceType)
        {
            ServiceType = serviceType;
        }

        public RegisterProfiledTypeAttribute(Type serviceType, ProductCode productCode, ComplianceRegion complianceRegion)
            : this(serviceType)
        {
        }

        public Type ServiceType { get; private set; }
    }
}

namespace VALNEVIK.Huxley.API.Core
{
    public enum ExceptionCodes
    {
        GeneralError,
        CouldNotIdentifyImportAssistFileFormat
    }

    public class HuxleyServiceException : Exception
    {
        public HuxleyServiceException(ExceptionCodes code, string message)
            : base(message)
        {
            Code = code;
        }

        public ExceptionCodes Code { get; private set; }
    }

    public class HuxleyApplicationException : Exception
    {
        public HuxleyApplicationException(string message)
            : base(message)
        {
        }
    }

    public class HuxleyValidationException : Exception
    {
        public HuxleyValidationException(string message)
            : base(message)
        {
        }
    }
}

namespace VALNEVIK.Huxley.API.Core.Validation
{
    public interface IValidationResult
    {
        bool IsError { get; }

        string Message { get; }
    }

    public class ValidationResult : IValidationResult
    {
        public ValidationResult(bool isError, string message)
        {
            IsError = isError;
            Message = message;
        }

        public bool IsError { get; private set; }

        public string Message { get; private set; }
    }
}

namespace VALNEVIK.Huxley.API
{
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

    /// <summary>
    /// The running application: one documents folder, and the assemblies whose registered
    /// classes it creates as services.
    /// </summary>
    public class HuxleyApplication
    {
        private readonly string _documentsPath;
        private readonly Assembly[] _serviceAssemblies;

        public HuxleyApplication(string documentsPath, params Assembly[] serviceAssemblies)
        {
            _documentsPath = documentsPath;
            _serviceAssemblies = serviceAssemblies;
        }

        public Version Version
        {
            get { return typeof(HuxleyApplication).Assembly.GetName().Version; }
        }

        /// <summary>
        /// Creates the class marked [RegisterProfiledType(typeof(T))], passing it the company file.
        /// </summary>
        public T CreateService<T>(ICompanyFile companyFile)
        {
            var type = _serviceAssemblies.SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.GetCustomAttributes<RegisterProfiledTypeAttribute>().Any(r => r.ServiceType == typeof(T)));
            if (type == null)
            {
                throw new HuxleyServiceException(ExceptionCodes.GeneralError, string.Format("No service is registered for {0}", typeof(T).Name));
            }
            return (T)Activator.CreateInstance(type, companyFile);
        }

        public string GetAllUsersDocumentsPath(bool create)
        {
            if (create)
            {
                Directory.CreateDirectory(_documentsPath);
            }
            return _documentsPath;
        }

        public string GetCurrentUserDocumentsPath(bool create)
        {
            return _documentsPath;
        }
    }
}

namespace VALNEVIK.Huxley.Services.Core
{
    using VALNEVIK.Huxley.API;

    public abstract class Service
    {
        protected Service(ICompanyFile companyFile)
        {
            CompanyFile = companyFile;
        }

        public ICompanyFile CompanyFile { get; private set; }

        public HuxleyApplication Application
        {
            get { return CompanyFile.Application; }
        }

        /// <summary>
        /// The data that the stand-in's own services read and save.
        /// </summary>
        internal JsonCompanyFile Data
        {
            get { return (JsonCompanyFile)CompanyFile; }
        }
    }
}

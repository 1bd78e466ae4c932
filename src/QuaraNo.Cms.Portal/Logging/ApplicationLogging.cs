using Microsoft.Extensions.Logging;
using QuaraNo.Cms.Entities;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Logging
{
    /// <summary>
    /// The application's log: messages by category, stored in the log table and passed to the
    /// host's logger.
    /// </summary>
    public class ApplicationLogging
    {
        private readonly ILogger<ApplicationLogging> _logger;

        public ApplicationLogging(ILogger<ApplicationLogging> logger)
        {
            _logger = logger;
        }

        public void Log(string category, string message, LogLevel level = LogLevel.Information)
        {
            _logger?.Log(level, "{Category}: {Message}", category, message);
            using var helper = EntityHelper.Create();
            var logCategory = helper.FetchOrCreate(LogCategoryFields.Label == category, () => new LogCategoryEntity { Label = category });
            helper.Save(new LogEntity { FkCategory = logCategory.Id, Message = message, Level = (int)level, DateCreated = DateTime.Now });
        }
    }
}

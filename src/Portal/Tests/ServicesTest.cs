using System;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Requests;
using Xunit;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Cms.Validation;

namespace QuaraNo.Cms.Portal.Tests
{
    public interface ITestScopedService
    {
    }

    public interface ITestTransientService
    {
    }

    public class TestTransientService : ITestTransientService
    {
    }

    public class TestScopedService : ITestScopedService
    {

    }

    /// <summary>
    /// Each instance is stamped with its creation time, so two resolutions can be told apart by
    /// Value.
    /// </summary>
    public class AScopedModel
    {
	    /// <summary>
	    /// just to prove something unique
	    /// </summary>
	    public DateTime Value { get; set; } = DateTime.Now;
    }

    public class ATransientModel
    {
	    /// <summary>
	    /// just to prove something unique
	    /// </summary>
	    public DateTime Value { get; set; } = DateTime.Now;
    }

    public class ASingletonModel
    {
	    /// <summary>
	    /// just to prove something unique
	    /// </summary>
	    public DateTime Value { get; set; } = DateTime.Now;
    }
}

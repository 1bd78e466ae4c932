/*
 * Checks which strings the email address attribute accepts. Plain, dotted, non-ASCII and
 * symbol-bearing local parts must pass, while a string with no @ and a single space must fail.
 * Each assertion calls IsValid directly, with no model binding involved.
 */
using QuaraNo.Cms.Validation;
using System.ComponentModel.DataAnnotations;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Models
{
    public class Model
    {
        [Fact]
        public void EmailAttributeTest()
        {
            var attribute = new EmailAddressAttribute();
            
            Assert.True(attribute.IsValid("jane@mail.example"));
            Assert.True(attribute.IsValid("jane.doe@mail.example"));
            Assert.True(attribute.IsValid("jäne.doe@mail.example"));
            Assert.True(attribute.IsValid("jane$.doe@mail.example"));
            
            Assert.False(attribute.IsValid("notanaddress"));
            Assert.False(attribute.IsValid(" "));
        }
    }
}

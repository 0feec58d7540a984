[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Evritix.Tests
{
    using System;
    using System.Linq;

    using Evritix.Library;
    using Evritix.Library.Sensors;

    using Xunit;

    public class ConnectionTests
    {
        [Fact]
        public void AcceptsAPhoneAndDiscoversItsSensors()
        {
            using (var phone = new Phone())
            {
                phone.Next("getSensors");
                phone.Send("{\"message\":\"availableSensors\",\"sensors\":[{\"type\":\"Movement.Accelerometer\",\"identifier\":\"acc\",\"active\":false}]}");
                Phone.Wait(() => phone.Device.Sensors.Any());
                Assert.Equal("acc", Assert.IsType<Accelerometer>(phone.Device.Sensors.Single()).Identifier);
            }
        }

        [Fact]
        public void AFailedPreconditionThrowsItsOwnException()
        {
            Assert.Throws<ArgumentNullException>(() => new DefaultProtocolFactory().WithConnection(null));
        }
    }
}

/*
 * Checks how stamps_topic packs its parts into one 32-bit value, and how ErrorDetail picks HRESULT
 * or topic handling by bit 31 to describe a code or judge whether the caller can correct it.
 */
using daltedor.common.ontology;
using Xunit;

namespace ThinClient.Tests
{
    public class OntologyTests
    {
        [Fact]
        public void TopicPacksItsPartsInto32Bits()
        {
            var topic = new stamps_topic(2, 0x155, 0x22, 0x11);

            // Department starts at bit 27, module at bit 16, category at bit 8 and item fills the
            // low byte; reading the integer back gives the same parts.
            Assert.Equal((2u << 27) | (0x155u << 16) | (0x22u << 8) | 0x11u, topic.as_integer);
            Assert.Equal(2u, new stamps_topic(topic.as_integer).parts.department);
            Assert.Equal(0x155u, new stamps_topic(topic.as_integer).parts.module);
            Assert.Equal(0x22u, new stamps_topic(topic.as_integer).parts.category);
            Assert.Equal(0x11u, new stamps_topic(topic.as_integer).parts.item);
        }

        [Fact]
        public void PartWiderThanItsFieldIsMasked()
        {
            // With three parts the first is the module: 0x1FFF is cut to the 11-bit field as
            // 0x7FF, 0x1AB to 0xAB and 0x1CD to 0xCD, giving 0x07FFABCD, with nothing spilling
            // into the department.
            var topic = new stamps_topic(0x1FFF, 0x1AB, 0x1CD);

            Assert.Equal(0x07FFABCDu, topic.as_integer);
            Assert.Equal(0u, topic.parts.department);
        }

        [Fact]
        public void DescriptionTakesTheHResultBranchWhenBit31IsSet()
        {
            Assert.Equal("Regwizard E Purchaserejected", ErrorDetail.GetDescription(2147810305));
            Assert.Equal("User cannot be activated; activation code supplied is invalid.", ErrorDetail.GetDescription(2147803552));
            // Codes with no known text fall back to a hex form, "COM error" on this branch and
            // "Topic error" on the other; 4522637 is 0x0045028D.
            Assert.Equal("COM error 0x8045028D.", ErrorDetail.GetDescription(0x80000000u | 4522637));
        }

        [Fact]
        public void DescriptionTakesTheTopicBranchOtherwise()
        {
            Assert.Equal("Unrecognized Response", ErrorDetail.GetDescription(4522753));
            Assert.Equal("Invalid MAC.", ErrorDetail.GetDescription(3802115));
            Assert.Equal("Topic error 0x0045028D.", ErrorDetail.GetDescription(4522637));
        }

        [Fact]
        public void CallerCorrectableFollowsTheBranch()
        {
            Assert.True(ErrorDetail.IsCallerCorrectable(4522754));
            Assert.False(ErrorDetail.IsCallerCorrectable(4522753));
            Assert.True(ErrorDetail.IsCallerCorrectable(2147746856));
            Assert.False(ErrorDetail.IsCallerCorrectable(2147810305));
        }
    }
}

/*
 * Checks how exception_t and its subclasses turn a topic or an HRESULT into code dumps and
 * messages, and how the string manipulators and padding styles that shape those messages join
 * their parts.
 */
using daltedor.common.dotnetex.exceptions;
using daltedor.common.dotnetex.exceptions.message_manipulators;
using daltedor.common.ontology;
using Xunit;
using Style = daltedor.common.dotnetex.exceptions.message_manipulators.common_padding_techniques.style_flags;

namespace ThinClient.Tests
{
    public class ExceptionTests
    {
        [Fact]
        public void DumpsATopicCode()
        {
            // Module 44 is 0x2c, so the parts 44, 2 and 3 read as 0x002c0203; passing true gives
            // the short form with abbreviated part names.
            var ex = new exception_t(new stamps_topic(44, 2, 3));

            Assert.Equal("code 0x002c0203; module 44, category 2, item 3", ex.dump_code());
            Assert.Equal("id 0x002c0203; mod=44 cat=2 itm=3", ex.dump_code(true));
        }

        [Fact]
        public void DumpsAnHResultWithAndWithoutItsSource()
        {
            var ex = new exception_t(0x80074C05);

            Assert.Equal(unchecked((int)0x80074C05), ex.HResult);
            // The low 16 bits 0x4C05 are 19461, which the dump splits as 19 × 1024 + 5 into source
            // 19 and code 5; true as the second argument keeps 19461 whole as the code.
            Assert.Equal("HRESULT 0x80074c05; facility 7, source 19, code 5", ex.dump_code());
            Assert.Equal("id 0x80074c05; fac=7 src=19 cod=5", ex.dump_code(true));
            Assert.Equal("HRESULT 0x80074c05; facility 7, code 19461", ex.dump_code(false, true));
            // 0x80070005 has source 0 under that split, and its short dump names no source.
            Assert.Equal("id 0x80070005; fac=7 cod=5", new hresult_exception(0x80070005).dump_code(true));
        }

        [Fact]
        public void MessagesGoThroughTheirManipulators()
        {
            var ex = new exception_t(0x80070005);
            ex.set_static_diagnostic_message_param(new append_string("while saving", Style.space_pad | Style.parenthesize_second).exec);

            Assert.Equal("Exception with HRESULT 0x80070005; facility 7, code 5 (while saving)", ex.DiagnosticMessage);
            // Message matches DiagnosticMessage while no message manipulator is set.
            Assert.Equal(ex.DiagnosticMessage, ex.Message);

            ex.set_static_message_param(new prepend_string("Rensarex", ":", Style.none, false).exec);
            // The message manipulator works on the plain HRESULT text, so the "(while saving)"
            // added by the diagnostic manipulator does not show in Message.
            Assert.Equal("Rensarex:Exception with HRESULT 0x80070005; facility 7, code 5", ex.Message);
        }

        [Fact]
        public void PaddingStylesJoinTwoStrings()
        {
            Assert.Equal("a \"b\"", common_padding_techniques.exec(Style.space_pad | Style.quote_second, "a", "b"));
            Assert.Equal("a(\"b\")", common_padding_techniques.exec(Style.parenthesize_second | Style.quote_second, "a", "b"));
            Assert.Equal("a b - ", common_padding_techniques.exec(Style.space_pad | Style.dash_after_second, "a", "b"));
            // With an empty first string the space pad is dropped and only the second string is
            // returned.
            Assert.Equal("b", common_padding_techniques.exec(Style.space_pad, "", "b"));
        }

        [Fact]
        public void PaddingStylesJoinThreeStrings()
        {
            Assert.Equal("a (b) - c", common_padding_techniques.exec(Style.space_pad | Style.parenthesize_second | Style.dash_after_second, "a", "b", "c"));
            // An empty third string adds nothing after the second.
            Assert.Equal("a \"b\"", common_padding_techniques.exec(Style.space_pad | Style.quote_second, "a", "b", ""));
            Assert.Equal("x y z", new append_string("y", "z", Style.space_pad, true).exec("x"));
            Assert.Equal("x y z", new prepend_string("x", "y", Style.space_pad, true).exec("z"));
        }

        [Fact]
        public void TopicExceptionReadsItsParts()
        {
            var ex = new topic_exception(exception_t.uncategorized_topic_value(70, 9));

            Assert.Equal(70u, ex.module);
            Assert.Equal(0u, ex.category);
            Assert.Equal(9u, ex.item);
        }
    }
}

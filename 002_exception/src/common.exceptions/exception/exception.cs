/*
 * Turns a numeric code into an exception whose text describes that code, and lets callers rewrite
 * that text afterwards. A code with its high bit set is treated as an HRESULT and split into
 * facility and code fields, with a further source/code split when bits 10–15 are nonzero. Any
 * other code is split into module, category and item by ontology.stamps_topic. Message and
 * DiagnosticMessage both build on implement_diagnostic_message. Before returning, they pass that
 * text through whichever manipulator delegates were set on the instance.
 */
using System;

using sd = System.Diagnostics;

namespace daltedor.common.dotnetex.exceptions
{
    public class exception_t : Exception
    {
        private enum category : int
        {
            none = 0
        };

        private uint code_;
        private exception_message_manipulator diag_msg_manip_;
        private exception_message_manipulator msg_manip_;

        /// <summary>
        /// Only codes with the high bit set are copied into HResult. For any other code the base
        /// HResult is left unchanged, and the value is kept only in code_.
        /// </summary>
        public exception_t(uint c)
        {
            code_ = c;
            if (is_error_hresult(c))
                HResult = (int)c;
        }

        /// <summary>
        /// Reinterprets the bits as signed, so this is true exactly when bit 31 is set, e.g.
        /// 0x80070005 but not 0x7FFFFFFF.
        /// </summary>
        public static bool is_error_hresult(uint c)
        {
            return ((int)c < 0);
        }

        public static string dump_the_code(uint c)
        {
            return dump_the_code(c, false);
        }

        public static string dump_the_code(uint c, bool terse)
        {
            return dump_the_code(c, terse, false);
        }

        /// <summary>
        /// The high bit picks the layout: HRESULT fields for error HRESULTs, topic fields for
        /// everything else.
        /// </summary>
        public static string dump_the_code(
            uint c,
            bool terse,
            bool ignore_proprietary_hresults)
        {
            return is_error_hresult(c) ? 
                dump_hresult_code(c, terse, ignore_proprietary_hresults) : 
                    dump_topic_code(c, terse);
        }
        
        public static string dump_topic_code(uint code)
        {
            return dump_topic_code(code, false);
        }

        /// <summary>
        /// The module, category and item split is done entirely by stamps_topic, which is built
        /// once for each field.
        /// </summary>
        public static string dump_topic_code(uint code, bool terse)
        {
            return String.Format(
                terse ?
                "id 0x{0:x8}; mod={1} cat={2} itm={3}" :
                "code 0x{0:x8}; module {1}, category {2}, item {3}",
                code,
                new daltedor.common.ontology.stamps_topic(code).parts.module,
                new daltedor.common.ontology.stamps_topic(code).parts.category,
                new daltedor.common.ontology.stamps_topic(code).parts.item );
        }

        public static string dump_hresult_code(uint code)
        {
            return dump_hresult_code(code, false);
        }

        public static string dump_hresult_code(uint code, bool terse)
        {
            return dump_hresult_code(code, terse, false );
        }
        
        /// <summary>
        /// When bits 10–15 are nonzero, the low word is shown as source and code. For 0x80041403:
        /// facility 4, source 5 ((0x1403 &amp; 0xfc00) &gt;&gt; 10) and code 3. For 0x80070005 the
        /// source is 0, so the plain form gives facility 7, code 5.
        /// </summary>
        public static string dump_hresult_code(
            uint code,
            bool terse,
            bool ignore_proprietary )
            {
            uint src=SC_HRESULT_SRC(code);
            return (src!=0 && !ignore_proprietary) ?
                String.Format(
                terse ?
                "id 0x{0:x8}; fac={1} src={2} cod={3}" :
                "HRESULT 0x{0:x8}; facility {1}, source {2}, code {3}",
                code,
                HRESULT_FACILITY(code),
                src,
                SC_HRESULT_CODE(code)
                ) :
                String.Format(
                terse ?
                "id 0x{0:x8}; fac={1} cod={2}" :
                "HRESULT 0x{0:x8}; facility {1}, code {2}",
                code,
                HRESULT_FACILITY(code),
                HRESULT_CODE(code)
                );
        }

        public uint code { get { return code_; } }
        public string dump_code()
        {
            return dump_code(false);
        }

        public string dump_code(bool terse)
        {
            return dump_code(terse, false);
        }

        public string dump_code(bool terse, bool ignore_proprietary_hresults)
        {
            return dump_the_code(code, terse, ignore_proprietary_hresults);
        }

        public delegate String exception_message_manipulator(String message);
        public void set_static_diagnostic_message_param(exception_message_manipulator m)
        {
            diag_msg_manip_ = m;
        }

        public void set_static_message_param(exception_message_manipulator m)
        {
            msg_manip_ = m;
        }

        public override String Message
        {
            get 
            {
                return message();
            }
        }

        public virtual string DiagnosticMessage
        {
            get { return diagnostic_message(); }
        }

        /// <summary>
        /// Uses only the diagnostic manipulator; msg_manip_ never affects this text.
        /// </summary>
        public string diagnostic_message() 
        { 
            return diag_msg_manip_ != null ?
                diag_msg_manip_(implement_diagnostic_message()) :
                implement_diagnostic_message();
        }

        /// <summary>
        /// The manipulator set by set_static_message_param wins. Otherwise the diagnostic
        /// manipulator is applied to the plain message. With neither set, the text is returned
        /// unchanged.
        /// </summary>
        public string message()
        {
            return msg_manip_ != null ?
                msg_manip_(implement_message()) :
                diag_msg_manip_ != null ?
                    diag_msg_manip_(implement_message()) :
                    implement_message();
        }

        /// <summary>
        /// Builds a topic whose category field is fixed at 0.
        /// </summary>
        public static ontology.stamps_topic uncategorized_topic_value(
            uint module, uint item)
        {
            return new ontology.stamps_topic( module, 0, item );
        }



        /// <summary>
        /// Overriding this changes the default text of both DiagnosticMessage and Message.
        /// </summary>
        protected virtual string implement_diagnostic_message()
        {
            return "Exception with " + dump_code();
        }

        /// <summary>
        /// Unless overridden, the user message is the same text as the diagnostic one.
        /// </summary>
        protected virtual string implement_message()
        {
            return implement_diagnostic_message();
        }

        /// <summary>
        /// Takes bits 16–28, e.g. 0x80070005 gives 7.
        /// </summary>
        private static uint HRESULT_FACILITY(uint hr)
        {
            return (hr >> 16) & 0x1FFF;
        }

        private static uint HRESULT_CODE(uint hr)
        {
            return (hr & 0xFFFF);
        }

        /// <summary>
        /// Bits 10–15 of the low word, so the proprietary code below is only the remaining 10 bits.
        /// </summary>
        private static uint SC_HRESULT_SRC(uint hr)
        {
            return (hr & 0xfc00) >> 10;
        }

        private static uint SC_HRESULT_CODE(uint hr)
        {
            return (hr & 0x3ff);
        }
    }

    public class hresult_exception : exception_t
    {
        public hresult_exception(uint c)
            : base(c)
        {
        }
    }
    public class topic_exception : exception_t
    {
        public topic_exception(uint c)
            : base(c)
        {
            
        }

        /// <summary>
        /// Each of these accessors decodes code again through stamps_topic on every read.
        /// </summary>
        public uint module
        {
            get
            {
                return new ontology.stamps_topic( code ).parts.module;
            }
        }
        public uint category
        {
            get
            {
                return new ontology.stamps_topic( code ).parts.category;
            }
        }

        public uint item
        {
            get
            {
                return new ontology.stamps_topic( code ).parts.item;
            }
        }
    }
}

/*
 * Packs a 32-bit topic identifier into five bit fields (item, category, module, department and
 * reserved, from the low bits to the high bits) and lets callers read or write each field or the
 * whole word. stamps_topic wraps a discrete value that holds the raw integer. The field properties
 * on discrete shift and mask that integer, while as_integer on the outer struct passes it through
 * unchanged. Fields are written through their masks, so a value too wide for its field loses its
 * high bits rather than spilling into its neighbours.
 */
namespace daltedor.common.ontology
{
    public struct stamps_topic
    {
        public discrete parts;
        
        public stamps_topic(uint value)
        {
            parts = new discrete(value);
        }
        
        public stamps_topic(stamps_topic that)
        {
            parts = that.parts;
        }
        
        /// <summary>
        /// Chaining to this(0) zeroes every bit, so department and reserved stay 0 and the field
        /// setters run on a fully assigned struct. For example, (1, 2, 3) sets module to
        /// 1&lt;&lt;16, category to 2&lt;&lt;8 and item to 3, giving 0x10203.
        /// </summary>
        public stamps_topic(uint module, uint category, uint item) : this(0)
        {
            parts.module = module;
            parts.category = category;
            parts.item = item;
        }
        
        public stamps_topic(uint department, uint module, uint category, uint item) : this(0)
        {
            parts.department = department;
            parts.module = module;
            parts.category = category;
            parts.item = item;
        }
        
        public uint as_integer
        {
            get => parts.as_integer;
            set => parts.as_integer = value;
        }

        /// <summary>
        /// Lets a topic be used wherever a uint is expected, and yields the packed word.
        /// </summary>
        public static implicit operator uint(stamps_topic value) => value.as_integer;
        
        public struct discrete
        {
            private enum max_value : uint
            {
                item = 0xFF,
                category = 0xFF,
                module = 0x7FF,
                department = 0x7,
                reserved = 0x3
            }
            
            /// <summary>
            /// Each mask is the field's maximum moved up by its shift; for example, module is 0x7FF
            /// &lt;&lt; 16 = 0x07FF0000.
            /// </summary>
            private enum mask : uint
            {
                item = (uint)max_value.item,
                category = (uint)max_value.category << (int)bit_shift.category,
                module = (uint)max_value.module << (int)bit_shift.module,
                department = (uint)max_value.department << (int)bit_shift.department,
                reserved = (uint)max_value.reserved << (int)bit_shift.reserved
            }
            
            private enum bit_length
            {
                item = 8, 
                category = 8, 
                module = 11,
                department = 3,
                reserved = 2,
            }
            
            /// <summary>
            /// Each shift adds up the lengths below it: item 0, category 8, module 16, department
            /// 27 and reserved 30, so the fields fill all 32 bits.
            /// </summary>
            public enum bit_shift
            {
                item = 0, 
                category = item + (int)bit_length.item, 
                module = category + (int)bit_length.category, 
                department = module + (int)bit_length.module, 
                reserved = department + (int)bit_length.department, 
            }

            internal uint as_integer;
            
            internal discrete(uint value) { as_integer = value; }
            
            public uint reserved
            {
                get => get_part((uint)mask.reserved, (int)bit_shift.reserved);
                set => set_part((uint)mask.reserved, (int)bit_shift.reserved, value);
            }
            
            public uint department
            {
                get => get_part((uint)mask.department, (int)bit_shift.department);
                set => set_part((uint)mask.department, (int)bit_shift.department, value);
            }
            
            public uint module
            {
                get => get_part((uint)mask.module, (int)bit_shift.module);
                set => set_part((uint)mask.module, (int)bit_shift.module, value);
            }
            
            public uint category
            { 
                get => get_part((uint)mask.category, (int)bit_shift.category); 
                set => set_part((uint)mask.category, (int)bit_shift.category, value); 
            }
            
            public uint item
            {
                get => get_part((uint)mask.item, (int)bit_shift.item); 
                set => set_part((uint)mask.item, (int)bit_shift.item, value);
            }
            
            /// <summary>
            /// Masks before shifting down, so the result runs from 0 to the field's maximum.
            /// </summary>
            private uint get_part(uint mask, int bit_shift) => (as_integer & mask) >> bit_shift;
            
            /// <summary>
            /// Clears the field's bits, then ORs in the shifted part cut to the field's mask. A
            /// category of 0x1FF is stored as 0xFF and leaves module untouched.
            /// </summary>
            private void set_part(uint mask, int bit_shift, uint part) => as_integer = (as_integer & ~mask) | ((part << bit_shift) & mask);
        }
    }
}

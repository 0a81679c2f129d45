using System;
using GARSAREX.ArcLink;

namespace GARSAREX.ArcLinkXT
{
    /* This is an implementation of the ArcLink XT like attribute to do Byte attributes */
    public class ByteAttribute : ArcLinkXTAttribute
    {
        //////////////////////////////////////////////////////////////////////////////////////
        //  Private Fields
        //////////////////////////////////////////////////////////////////////////////////////

        private byte[] value;

        //////////////////////////////////////////////////////////////////////////////////////
        //  Public Fields
        //////////////////////////////////////////////////////////////////////////////////////

        public byte lowLimit;
        public byte highLimit = 0xff;
        
        //////////////////////////////////////////////////////////////////////////////////////
        //  Constructors
        //////////////////////////////////////////////////////////////////////////////////////
        /* Constructor */
        public ByteAttribute(UInt16 alid, PropertyType attrType, string attrName, byte attrValue, 
            byte lowLim, byte highLim, Units attrUnits, int attrDecimal, AttributeEE attrEE, AttributeClass attrClass)
                : base(alid, attrName, attrType, attrClass, attrUnits, attrDecimal, attrEE)
        {
            // One slot per WeldSeqState value; states are used as indexes directly, so any state
            // of 16 or more throws IndexOutOfRangeException.
            this.value = new byte[16];

            for (int  indx= 0; indx<16;indx++)
            {
                // Every state starts with the same initial value.
                this.value[indx] = attrValue;
            }
            this.lowLimit = lowLim;
            this.highLimit = highLim;

        }

        //////////////////////////////////////////////////////////////////////////////////////
        //  Properties
        //////////////////////////////////////////////////////////////////////////////////////

        public override int ByteLength { get { return 1; } }  /* Read as Property */
        
        //////////////////////////////////////////////////////////////////////////////////////
        //  Delegates
        //////////////////////////////////////////////////////////////////////////////////////

        /* Definition of the delegate prototype used to intercept ReadValue function calls */
        public delegate byte ReadValueHandler(WeldSeqState state);

        /* Definition of the delegate prototype used to intercept WriteValue function calls */
        public delegate void WriteValueHandler(byte value, WeldSeqState state);

        
        //////////////////////////////////////////////////////////////////////////////////////
        //  Events
        //////////////////////////////////////////////////////////////////////////////////////
        /* Define an event to handle Read function calls*/
        public event ReadValueHandler OnReadValue;

        /* Define an event to handle Write function calls */
        public event WriteValueHandler OnWriteValue;
        

        //////////////////////////////////////////////////////////////////////////////////////
        //  Public Methods
        //////////////////////////////////////////////////////////////////////////////////////

        /* Function to get the attribute value */
        public byte GetValue()
        {
            // Reads the Idle slot, so for CommandSMem and ReferenceSMem it may differ from values
            // set for other states.
            return GetValue(WeldSeqState.Idle);
        }

        public byte GetValue(WeldSeqState state)
        {

            /* If there is an event defined call it to get the value to be returned by the GetValue() call */
            if (this.OnReadValue != null)
            {
                // A read handler's result is stored into that state's slot, so later reads without
                // the handler see it.
                this.value[(int) state] = this.OnReadValue(state);
            }

            /* Return whatever is in our value field. */
           return this.value[(int)state];
        }

        public void SetValue(byte val)
        {
            // Writing through Idle still fills all 16 slots unless the attribute is CommandSMem or
            // ReferenceSMem.
            SetValue(val, WeldSeqState.Idle);
        }

        /* Function to set the attribute value */
        public void SetValue(byte val, WeldSeqState state)
        {
            
            /* Check Low Limits */
            if (val < lowLimit)
            {
                /*  If the value is lower than the low limit throw an arclink error */
                throw new ArcLinkError(ErrorCode.AttributeLowLimit, 0, Service.Write, Property.Value, ALID);
            }

            /* Check High Limits */
            if (val > highLimit)
            {
                /* If value  is higher that high limit throw an arclink error */
                throw new ArcLinkError(ErrorCode.AttributeHighLimit, 0, Service.Write, Property.Value, ALID);
            }

            /* Modify Value at appropriate memory depended if odd or even */
            /* G and R memory it will be the same for all */
            if (this.AttrClass == AttributeClass.CommandSMem || this.AttrClass == AttributeClass.ReferenceSMem)
                this.value[(int) state] = val;
            else
            {
                // All other classes keep one value for every state, so a write to any state
                // overwrites them all.
                for (int indx = 0; indx < 16; indx++)
                {
                    this.value[indx] = val;
                }
            }

            /* If we have an event listener for the Write operation call it with the arguments it needs */
            if (this.OnWriteValue != null)
            {
                // The handler runs only after the limit checks pass and the value is stored; a
                // throwing handler leaves the new value in place.
                this.OnWriteValue(val, state);
            }
            

        }
    }
    
}

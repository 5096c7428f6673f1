/*
 * Holds pick-list data: PickListCategory pairs a headline with a list number, and
 * PickListInstruction stores a name, an instruction name, parameter and alternative numbers and a
 * keyword flag, all read-only after construction. Each copy constructor first sets default values
 * and then copies from the source inside a try, so a failing copy leaves defaults for every field
 * not yet copied. PickList is a List<PickListInstruction> whose indexer routes index errors
 * through ExceptionHelp.GenerateException instead of letting them reach the caller directly.
 */
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public class PickListCategory
    {
        string _headLine;
        int _listNo;

        public PickListCategory(string headline, int listnumber)
        {
            _headLine = headline;
            _listNo = listnumber;
        }

        public PickListCategory(PickListCategory pickListCategory)
        {
            // Defaults are set before the try so the fields hold defined values even if reading
            // from the source fails.
            _headLine = string.Empty;
            _listNo = 0;
            try
            {
                _headLine = pickListCategory.Name;
                _listNo = pickListCategory.PickListCategoryID;
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "PickListCategory", e);
            }
        }

        public string Name
        {
            get
            {
                return _headLine;
            }
        }

        public int PickListCategoryID
        {
            get
            {
                return _listNo;
            }
        }
    }

    public class PickListInstruction
    {
        string _name;
        string _instr;
        int _parameter;
        int _alternative;
        bool _keyword;

        public PickListInstruction(string name, string instr, int parameter, int alternative, bool keyword)
        {
            _name = name;
            _instr = instr;
            _parameter = parameter;
            _alternative = alternative;
            _keyword = keyword;
        }

        public PickListInstruction(PickListInstruction instruction)
        {
            // Fields are copied in order, so a failure leaves later fields at these defaults.
            _name = string.Empty;
            _instr = string.Empty;
            _parameter = 0;
            _alternative = 0;
            _keyword = false;
            try
            {
                _name = instruction.Name;
                _instr = instruction.InstructionName;
                _parameter = instruction.ParameterNumber;
                _alternative = instruction.AlternativeNumber;
                _keyword = instruction.KeyWord;
            }
            catch (System.Exception e)
            {
                ExceptionHelp.GenerateException(this, "PickListInstruction", e);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string InstructionName
        {
            get
            {
                return _instr;
            }
        }

        public int ParameterNumber
        {
            get
            {
                return _parameter;
            }
        }

        public int AlternativeNumber
        {
            get
            {
                return _alternative;
            }
        }

        public bool KeyWord
        {
            get
            {
                return _keyword;
            }
        }
    }

    public class PickList : List<PickListInstruction>
    {
        public PickList() : base() { }

        public PickList(int capacity) : base(capacity) { }

        /// <summary>
        /// Declared with new, so it hides rather than overrides the base indexer; code holding the
        /// list as List&lt;PickListInstruction&gt; or IList&lt;PickListInstruction&gt; uses the
        /// base indexer and skips this error handling.
        /// </summary>
        public new PickListInstruction this[int index]
        {
            get
            {
                // Stays null if the index is out of range and GenerateException returns.
                PickListInstruction instruction = null;
                try
                {
                    instruction = base[index];

                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Get PickListInstruction", e);
                }
                return instruction;
            }
            set
            {
                try
                {
                    // A failed set, for example an index equal to Count, leaves the list
                    // unchanged.
                    base[index] = value;
                }
                catch (System.Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Set PickListInstruction", e);
                }
            }
        }
    }
}

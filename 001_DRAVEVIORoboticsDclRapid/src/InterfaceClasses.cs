using System;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    /// <summary>
    /// The ObjectInfo class an interface to Rapid object information.
    /// </summary>
    public class ObjectInfo
    {
        private ObjectType _type;
        private ObjectExpType _expType;
        private TextPos _pos;
        private string _datatype;
        private int _index;
        private int _smtListLenght;

        /// <summary>
        /// Default constructor. 
        /// </summary>
        public ObjectInfo(TextPos pos, ObjectType type, string datatype, int index, int smtListLenght)
        {
            _type = type;
            _pos = pos;
            _datatype = datatype;
            _index = index;
            _smtListLenght = smtListLenght;
            // Objects built without an expression type report None.
            _expType = ObjectExpType.None;
        }

        /// <summary>
        /// Constructor for object type expression object
        /// </summary>
        public ObjectInfo(TextPos pos, ObjectType type, ObjectExpType expType, string datatype, int index, int smtListLenght) : 
            this(pos, type, datatype, index, smtListLenght)
        {
            _expType = expType;
        }

        /// <summary>
        /// Object property Index.
        /// </summary>
        public int Index
        {
            get
            {
                return _index;
            }
        }

        /// <summary>
        /// Object property StatementListLenght.
        /// </summary>
        public int StatementListLenght
        {
            get
            {
                return _smtListLenght;
            }
        }

        /// <summary>
        /// Object property First.
        /// </summary>
        public bool First
        {
            get
            {
                // Index counts from 1, so First holds for index 1.
                return _index == 1;
            }
        }

        /// <summary>
        /// Object property Last 
        /// </summary>
        public bool Last
        {
            get
            {
              // Index counts from 1, so Last holds for index equal to the list length.
              return (_index == _smtListLenght ? true : false);
            }
        }

        /// <summary>
        /// Object property Type.
        /// </summary>
        public ObjectType Type
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Object property ExpressionType.
        /// </summary>
        public ObjectExpType ExpressionType
        {
            get
            {
                return _expType;
            }
        }

        /// <summary>
        /// Object property Position.
        /// </summary>
        public TextPos Position
        {
            get
            {
                return _pos;
            }
        }

        /// <summary>
        /// Object property DataType.
        /// </summary>
        public string DataType
        {
            get
            {
                return _datatype;
            }
        }
    }

    /// <summary>
    /// The ArgumentInfo class an interface to Rapid routine argument information.
    /// </summary>
    public class ArgumentInfo
    {
        private int _argNo;
        private int _altNo;
        private TextPos _pos;

        /// <summary>
        /// Default constructor. 
        /// </summary>
        public ArgumentInfo(int argNo, int altNo, TextPos pos)
        {
            _argNo = argNo;
            _altNo = altNo;
            _pos = pos;
        }

        /// <summary>
        /// Object property ArgumentNumber.
        /// </summary>
        public int ArgumentNumber
        {
            get
            {
                return _argNo;
            }
        }

        /// <summary>
        /// Object property AlternativeArgumentNumber.
        /// </summary>
        public int AlternativeArgumentNumber
        {
            get
            {
                return _altNo;
            }
        }

        /// <summary>
        /// Object property Position.
        /// </summary>
        public TextPos Position
        {
            get
            {
                return _pos;
            }
        }
    }

    /// <summary>
    /// The RapidRulesArgument class is a struct interface to Routine Parameter rules information.
    /// </summary>
    public class RapidRulesArgument
    {
        /// <summary>
        /// The ArgumentNumber data member: ArgumentNumber.
        /// </summary>
        public uint ArgumentNumber;
        /// <summary>
        /// The Required data member: required/optional argument.
        /// </summary>
        public bool Required;
        /// <summary>
        /// The Declare data member: true if it's a variable parameter
        /// </summary>
        public bool Declare;
        /// <summary>
        /// The ArgumentName data member: argument name.
        /// </summary>
        public string ArgumentName;
        /// <summary>
        /// The ArgumentSymbolName data member. symbol name (#Param1 etc.).
        /// </summary>
        public string ArgumentSymbolName;
        /// <summary>
        /// The ObjectType data member: ObjectType (PERS, VAR etc.).
        /// </summary>
        public string ObjectType;
        /// <summary>
        /// The DataType data member.
        /// </summary>
        public string DataType;
        /// <summary>
        /// The DataValue data member. data value.
        /// </summary>
        public string DataValue;

        public RapidRulesArgument(uint argno, int required, int declare, string argname, string argsym, string objtype, string dattype, string datvalue)
        {
            ArgumentNumber = argno;
            // Any nonzero required value counts as a required argument.
            Required = (required == 0 ? false : true);
            // Any nonzero declare value marks a variable parameter.
            Declare = (declare == 0 ? false : true);
            ArgumentName = argname;
            ArgumentSymbolName = argsym;
            this.ObjectType = objtype;
            DataType = dattype;
            DataValue = datvalue;
        }
    }

    /// <summary>
    /// The PreferableDataType class an interface to Rapid object Preferable DataType object information.
    /// </summary>
    public class PreferableDataType
    {
        private string _name;
        private string _type;

        /// <summary>
        /// Default constructor. 
        /// </summary>
        public PreferableDataType(string name, string type)
        {
            _name = name;
            _type = type;
        }

        /// <summary>
        /// Object property Name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Object property Type.
        /// </summary>
        public string type
        {
            get
            {
                return _type;
            }
        }
    }
}

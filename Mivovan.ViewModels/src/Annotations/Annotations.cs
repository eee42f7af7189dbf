using System;

#pragma warning disable 1591
// ReSharper disable UnusedParameter.Local
// ReSharper disable InconsistentNaming

namespace Mivovan.ViewModels.Annotations {
    /// <summary>
    /// Flag values are powers of two so they combine; Default is 7, that is 1 | 2 | 4.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        Access = 1,

        Assign = 2,

        InstantiatedWithFixedConstructorSignature = 4,

        InstantiatedNoFixedConstructorSignature = 8
    }

    /// <summary>
    /// WithMembers is 3, that is Itself | Members.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = 3
    }

    /// <summary>
    /// Used to specify a type condition for an expression.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Specifies that the assertion is true when the associated expression is true.
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Specifies that the assertion is true when the associated expression is false.
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Specifies that the assertion is true when the associated expression is null.
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Specifies that the assertion is true when the associated expression is not null.
        /// </summary>
        IS_NOT_NULL = 3
    }

    /// <summary>
    /// UpdatedContent is 6, which includes the ModifyExistingContent bit 2.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        /// <summary>
        /// Collection is only read from
        /// </summary>
        Read  = 1,
        ModifyExistingContent = 2,
        UpdatedContent = ModifyExistingContent | 4,
    }
}

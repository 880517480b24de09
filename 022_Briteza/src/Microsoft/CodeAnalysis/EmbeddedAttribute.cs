/*
 * Declares an empty internal sealed attribute type with default usage rules.
 */
using System;

namespace Microsoft.CodeAnalysis;
internal sealed class EmbeddedAttribute : Attribute;

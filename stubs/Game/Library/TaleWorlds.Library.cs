// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.Library
{
    public struct Color
    {
    }

    public static class Colors
    {
    }

    public class CommandLineArgumentFunctionAttribute : Attribute
    {
    }

    public class DataSourcePropertyAttribute : Attribute
    {
    }

    public class InquiryData
    {
    }

    public class InquiryElement
    {
    }

    public static class MathF
    {
    }

    public struct MatrixFrame
    {
    }

    public struct Vec2
    {
    }

    public struct Vec3
    {
    }

    public class ViewModel
    {
    }

    public static class BasePath
    {
    }

    public static class InformationManager
    {
    }

    public class InformationMessage
    {
    }

    public enum InputUsageMask
    {
    }

    public class MBList<T>
    {
    }

    public class MultiSelectionInquiryData
    {
    }
}

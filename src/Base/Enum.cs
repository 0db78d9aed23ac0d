namespace PaintDotNet.Base
{
    /// <summary>
    /// The parameter enums that the jobs read from Args values.
    /// </summary>
    public class Enum
    {
        /// <summary>
        /// Inside PaintDotNet.Base the name Enum means this class, so System.Enum has to be written
        /// in full there.
        /// </summary>
        public enum DefineObjectsParameters { manual, auto }

        public enum ContourParameters { minRect }

        public enum FieldOfViewParameters { insideFieldOfView, selectOut, deleteOut }

        public enum StyleParameters { fill, drawLine }

        public enum ProcessingParameters { extraction }

        public enum Structure { Line, RightLine, Vertical, LeftLine, Rectangle, Cross, Ellipse, Auto }

        public enum FilterParameters { Area, Roundness, Aspect, Perimeter }

        public enum MeasurementUnit { Pixel, CM }

        public enum FunctionParameters { IncludeConditions, ExcludeConditions }
    }
}

// Stands in for the UI framework's table column description: title, width and how it renders.
using System.Collections.Generic;

namespace AppUiFramework.DataGrid.CellPanels
{
    public class PlasticTableColumn
    {
        public enum Render
        {
            Normal,
            Text,
            TextOnly,
            OnlyText,
            BodyColumn,
            Tooltip,
            Autoexpanded,
            Link,
            Image,
            IconAndText,
            ImageAndText,
            IconOnly,
            BeforeNameColumn,
            WholeRow,
            Tree,
            Multiline,
            Git,
            CheckBoxIconAndText
        }

        public enum Type
        {
            Regular,
            String,
            Text,
            Name,
            Long,
            Date,
            DateTime
        }

        public string Name { get { return mName; } }
        public double Width { get { return mWidth; } }
        public object HeaderContent { get { return mHeaderContent; } }
        public Render[] Renders { get { return mRenders; } }

        public PlasticTableColumn(string name, double width, params Render[] renders)
            : this(name, width, null, renders)
        {
        }

        public PlasticTableColumn(string name, double width, object headerContent, Render[] renders)
        {
            mName = name;
            mWidth = width;
            mHeaderContent = headerContent;
            mRenders = renders ?? new Render[0];
        }

        public bool Has(Render render)
        {
            return System.Array.IndexOf(mRenders, render) >= 0;
        }

        public static List<string> GetColumnNames(PlasticTableColumn[] columns)
        {
            List<string> result = new List<string>();

            foreach (PlasticTableColumn column in columns)
                result.Add(column.Name);

            return result;
        }

        readonly string mName;
        readonly double mWidth;
        readonly object mHeaderContent;
        readonly Render[] mRenders;
    }
}

/*
 * Loads a scene XML file into tile-map dimensions, a byte tile map and an array of entity records.
 * Import checks for a Scene document element, finds its Nodes child and the first child of that
 * whose Type is Root, then ProcessNodes walks the root's direct children. Children of Type Node
 * add entity instances offset by their own XForm origin, and a child of Type TileMap fills the
 * tile map and sets its origin. After the walk, every entity is shifted by minus the tile-map
 * origin. That origin is a static field reset on each Import, so imports running at the same time
 * share it.
 */
using System;
using System.Xml;
using Sce.PlayStation.Core;

namespace TwoDeePSM
{
    public class SceneData
    {
        public int tileMapWidth;
        public int tileMapHeight;
        /// <summary>
        /// Row-major: tile (column, row) sits at column + row * tileMapWidth.
        /// </summary>
        public byte[] tileMap;
        public SceneEntity[] levelEntities;


        /// <summary>
        /// Set from the TileMap node's XForm, then increased by MapOriginX * 64 and MapOriginY * 48
        /// in ProcessTileMap.
        /// </summary>
        protected static Vector2 m_vTileMapOrigin = new Vector2( );

        /// <summary>
        /// A node not named XForm yields a zero Scale with every other field as new NodeXForm()
        /// leaves it. A null node throws NullReferenceException at node.Name.
        /// </summary>
        private static NodeXForm ProcessXForm( XmlNode node )
        {
            NodeXForm nodeXForm = new NodeXForm();
            nodeXForm.Scale = Vector2.Zero;

            if ( node.Name == "XForm" )
            {
                nodeXForm.Position.X = XmlHelper.GetAttributeFloatValueFromHex( node, "X" );
                nodeXForm.Position.Y = XmlHelper.GetAttributeFloatValueFromHex( node, "Y" );
                nodeXForm.Position.Z = XmlHelper.GetAttributeFloatValueFromHex( node, "Z" );

                nodeXForm.Scale.X = XmlHelper.GetAttributeFloatValueFromHex( node, "XScale" );
                nodeXForm.Scale.Y = XmlHelper.GetAttributeFloatValueFromHex( node, "YScale" );

                nodeXForm.Rotation = XmlHelper.GetAttributeFloatValueFromHex( node, "Rotation" );
            }

            return nodeXForm;
        }

        /// <summary>
        /// The array grows by each group's Count attribute, not by the number of EntityInstance
        /// children. More children than Count overflows the array, and fewer leaves null slots
        /// after the group's entities. A missing or zero Count leaves levelEntities as it was.
        /// </summary>
        private static void ProcessEntityInstances( XmlNode parent, SceneData output, Vector2 vOrigin )
        {
            int count = 0;
            int.TryParse( XmlHelper.GetAttributeValue( parent, "Count" ), out count );

            if ( count != 0 )
            {
                // Starting from the current length lets entity groups from several Node children
                // append to one array.
                int first = output.levelEntities == null ? 0 : output.levelEntities.Length;
                Array.Resize( ref output.levelEntities, first + count );

                XmlNode xmlNode = parent.FirstChild;
                // count is reused from here on as the next write index into levelEntities.
                count = first;

                for ( ; xmlNode != null; xmlNode = xmlNode.NextSibling )
                {
                    if ( xmlNode.Name == ("EntityInstance") )
                    {
                        SceneEntity entityInstance = new SceneEntity();
                        entityInstance.Type = XmlHelper.GetAttributeValue( xmlNode, "Type" );
                        entityInstance.TypeID = XmlHelper.GetAttributeIntValue( xmlNode, "TypeID" );
                        entityInstance.UID = XmlHelper.GetAttributeIntValue( xmlNode, "UID" );
                        entityInstance.LinkUID = XmlHelper.GetAttributeIntValue( xmlNode, "LinkUID" );

                        entityInstance.Speed = XmlHelper.GetAttributeFloatValue( xmlNode, "Speed" );
                        entityInstance.Phase = XmlHelper.GetAttributeFloatValue( xmlNode, "Phase" );
                        entityInstance.Motion = XmlHelper.GetAttributeIntValue( xmlNode, "Motion" );
                        entityInstance.Text = XmlHelper.GetAttributeValue( xmlNode, "Text" );
                        entityInstance.ExtraData = XmlHelper.GetAttributeValue( xmlNode, "ExtraData" );

                        // Only the first child is examined; if it is not an XForm, the entity gets
                        // a zero scale.
                        NodeXForm xform = ProcessXForm( xmlNode.FirstChild );

                        entityInstance.Position = xform.Position;
                        entityInstance.Scale = xform.Scale;
                        entityInstance.Rotation = xform.Rotation;

                        entityInstance.Position.X += vOrigin.X;
                        entityInstance.Position.Y += vOrigin.Y;

                        output.levelEntities[ count ] = entityInstance;
                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// Reads X and Y from the first direct XForm child, or returns (0, 0) if there is none.
        /// </summary>
        private static Vector2 GetXFormOrigin( XmlNode node )
        {
            Vector2 result = new Vector2( ( 0.0f ), ( 0.0f ) );

            XmlNode xmlNode;

            if ( FindChild( node, "XForm", out xmlNode ) )
            {
                result.X = XmlHelper.GetAttributeFloatValueFromHex( xmlNode, "X" );
                result.Y = XmlHelper.GetAttributeFloatValueFromHex( xmlNode, "Y" );
            }

            return result;
        }

        /// <summary>
        /// Only direct children of the root are visited; Node elements nested deeper are not read.
        /// </summary>
        private static void ProcessNodes( XmlNode parent, SceneData output )
        {
            XmlNode xmlNode = parent.FirstChild;

            for ( ; xmlNode != null; xmlNode = xmlNode.NextSibling )
            {
                string name = xmlNode.Name;

                string nodeType = XmlHelper.GetAttributeValue( xmlNode, "Type" );

                if ( name == "Node" )
                {
                    if ( nodeType == "Node" )
                    {
                        Vector2 origin = GetXFormOrigin( xmlNode ); 

                        XmlNode instances;

                        if ( FindChild( xmlNode, "EntityInstances" , out instances ) )
                        {
                            ProcessEntityInstances( instances, output, origin );
                        }
                    }
                    else if ( nodeType == "TileMap" )
                    {
                        // A second TileMap child overwrites both the origin and the tile map.
                        m_vTileMapOrigin = GetXFormOrigin( xmlNode );

                        ProcessTileMap( xmlNode, output );
                    }
                }
            }

            // If no entity group set levelEntities, it is still null here and reading Length
            // throws NullReferenceException.
            int count = output.levelEntities.Length;

            for ( int i = 0; i < count; i++ )
            {
                // Example: an entity at local (10, 20) under a Node origin of (100, 0) is stored
                // at (110, 20); with a tile-map XForm of (0, 0) and MapOriginX 2, the origin X is
                // 128, so the final X is -18. Subtracting after the walk makes the order of
                // TileMap and Node children irrelevant.
                output.levelEntities[ i ].Position.X -= m_vTileMapOrigin.X;
                output.levelEntities[ i ].Position.Y -= m_vTileMapOrigin.Y;
            }
        }

        private static void ProcessTileMap( XmlNode parent, SceneData output )
        {
            output.tileMapWidth = XmlHelper.GetAttributeIntValue( parent, "MapWidth" );
            output.tileMapHeight = XmlHelper.GetAttributeIntValue( parent, "MapHeight" );

            // Adds to the XForm origin that ProcessNodes stored just before this call, so the call
            // order there matters.
            m_vTileMapOrigin.X += XmlHelper.GetAttributeFloatValue( parent, "MapOriginX" ) * 64;
            m_vTileMapOrigin.Y += XmlHelper.GetAttributeFloatValue( parent, "MapOriginY" ) * 48;

            output.tileMap = new byte[ output.tileMapWidth * output.tileMapHeight ];
            
            XmlNode xmlNode = parent.FirstChild;

            int row = 0;

            for ( ; xmlNode != null; xmlNode = xmlNode.NextSibling )
            {
                if (xmlNode.Name == "Map")
                {
                    string rowString = XmlHelper.GetAttributeValue( xmlNode, "Row" );

                    // Each tile takes two characters; a trailing odd character is ignored.
                    int count = rowString.Length / 2;

                    int r = 0;
                    for ( int i = 0; i < count; i++ )
                    {
                        char charC = rowString[ r++ ];
                        char charC1 = rowString[ r++ ];

                        // Only the digits and lowercase a to f decode to their hex values.
                        // Example: "3f" gives 3 and 15, so the value is (3 << 4) + 15 = 63.
                        int num = charC <= '9' ? charC - 48 : ( ( int ) charC - 97 + 10 );
                        int num2 = charC1 <= '9' ? charC1 - 48 : ( ( int ) charC1 - 97 + 10 );

                        int value = (num << 4) + num2;

                        // A row longer than MapWidth spills into the next row's cells, which that
                        // row later overwrites; more Map rows than MapHeight throw
                        // IndexOutOfRangeException.
                        output.tileMap[ i + row * output.tileMapWidth ] = (byte)value;
                    }

                    row++;
                }
            }
        }

        /// <summary>
        /// Returns the first direct child with that name only; node is null when it returns false.
        /// </summary>
        private static bool FindChild( XmlNode parent, string name, out XmlNode node )
        {
            XmlNode xmlNode = parent.FirstChild;

            while ( xmlNode != null && xmlNode.Name != name )
            {
                xmlNode = xmlNode.NextSibling;
            }

            if ( xmlNode != null )
            {
                node = xmlNode;
                return true;
            }
            else
            {
                node = null;
                return false;
            }
        }

        /// <summary>
        /// Matches on the Type attribute, whatever the element name, and returns null if no child
        /// has Type Root.
        /// </summary>
        private static XmlNode GetRootNode( XmlNode parent )
        {
            XmlNode xmlNode = parent.FirstChild;

            XmlNode found = null;

            for ( ; xmlNode != null; xmlNode = xmlNode.NextSibling )
            {
                string nodeType = XmlHelper.GetAttributeValue( xmlNode, "Type" );

                if ( nodeType == "Root" )
                {
                    found = xmlNode;

                    break;
                }
            }

            return found;
        }

        public static SceneData Import(string filename)
        {
            SceneData sceneData = null;

            m_vTileMapOrigin = new Vector2();

            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external resources referenced by the file, such as a DTD, are not
            // fetched.
            xmlDocument.XmlResolver = null;

            // Backslashes become forward slashes before the path is passed to XmlDocument.Load.
            xmlDocument.Load( filename.Replace( '\\', '/' ) );

            // Every path below either creates sceneData or throws FormatException, so Import never
            // returns null.
            if ( xmlDocument.DocumentElement.Name == "Scene" )
            {
                XmlNode xmlNode = xmlDocument.DocumentElement.FirstChild;

                while ( xmlNode != null && xmlNode.Name != "Nodes" )
                {
                    xmlNode = xmlNode.NextSibling;
                }

                if ( xmlNode != null )
                {
                    sceneData = new SceneData();

                    XmlNode root = GetRootNode( xmlNode );

                    if ( root != null )
                    {
                        ProcessNodes( root, sceneData );
                    }
                    else
                    {
                        throw new FormatException( "Cannot find Root Node" );
                    }

                }
                else
                {
                    throw new FormatException( "Cannot find Nodes element" );
                }
            }
            else
            {
                throw new FormatException( "not a valid Scene file" );
            }

            return sceneData;
        }
    }

}

/*
 * Holds one device entry as a plain mutable record: IDTech device type, product image, display
 * name, selected and connected flags, and a drawing rectangle. The constructor fills every value,
 * and setRectangle, setSelected, setConnected or the properties replace them later, with no checks
 * or side effects.
 */
using System;
using System.Drawing;
using IDTechSDK;

namespace Augusta
{
    public class DeviceInfo
    {
        /// <summary>
        /// Assigns through the properties, which replaces the field initializers; a null image or
        /// name is stored as given.
        /// </summary>
        public DeviceInfo(IDT_DEVICE_Types _type, Image _productPicture, String _name, Boolean _selected, Boolean _connected, Rectangle _drawRectangle)
        {
            type = _type;
            productPicture = _productPicture;
            name = _name;
            selected = _selected;
            connected = _connected;
            drawRectangle = _drawRectangle;
        }

        public void setRectangle(Rectangle _drawRectangle)
        {
            drawRectangle = _drawRectangle;
        }

        public void setSelected(Boolean _selected)
        {
            selected = _selected;
        }
        public void setConnected(Boolean _connected)
        {
            connected = _connected;
        }


        IDT_DEVICE_Types type_;
        public IDT_DEVICE_Types type
        {
            get { return this.type_; }
            set { this.type_ = value; }
        }

        Image productPicture_ = null;
        public Image productPicture
        {
            get { return this.productPicture_; }
            set { this.productPicture_ = value; }
        }

        String name_ = null;
        public String name
        {
            get { return this.name_; }
            set { this.name_ = value; }
        }

        Boolean selected_ = false;
        public Boolean selected
        {
            get { return this.selected_; }
            set { this.selected_ = value; }
        }

        Boolean connected_ = false;
        public Boolean connected
        {
            get { return this.connected_; }
            set { this.connected_ = value; }
        }

        /// <summary>
        /// Rectangle is a struct, so the getter returns a copy; editing that copy leaves the stored
        /// rectangle unchanged, so replace it through the setter.
        /// </summary>
        Rectangle drawRectangle_ = Rectangle.Empty;
        public Rectangle drawRectangle
        {
            get { return this.drawRectangle_; }
            set { this.drawRectangle_ = value; }
        }

    }
}

using System;
using System.Xml.Serialization;

namespace FenbeRex.ZendaNex.NotificationData
{
    // Windows toast notification XML:
    // <toast launch="" scenario=""><visual><binding template=""><text/>...</binding></visual>
    // <actions><action activationType="" arguments="" content=""/>...</actions></toast>

    [Serializable]
    [XmlRoot("toast")]
    public class toast
    {
        /// <summary>
        /// XmlSerializer leaves out null elements and attributes, so a toast without actions writes
        /// no actions element.
        /// </summary>
        [XmlElement("visual")]
        public toastVisual visual;

        [XmlElement("actions")]
        public toastActions actions;

        [XmlAttribute("launch")]
        public string launch;

        [XmlAttribute("scenario")]
        public string scenario;
    }

    [Serializable]
    public class toastVisual
    {
        [XmlElement("binding")]
        public toastVisualBinding binding;
    }

    [Serializable]
    public class toastVisualBinding
    {
        /// <summary>
        /// Each string becomes its own text element directly under binding, in array order, with no
        /// wrapping element.
        /// </summary>
        [XmlElement("text")]
        public string[] text;

        [XmlAttribute("template")]
        public string template;
    }

    [Serializable]
    public class toastActions
    {
        /// <summary>
        /// Each action is written as a sibling action element, with no extra wrapper.
        /// </summary>
        [XmlElement("action")]
        public toastActionsAction[] action;
    }

    [Serializable]
    public class toastActionsAction
    {
        [XmlAttribute("activationType")]
        public string activationType;

        [XmlAttribute("arguments")]
        public string arguments;

        [XmlAttribute("content")]
        public string content;
    }
}

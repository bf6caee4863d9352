/*
 * Reads a VAST ad document into one VastParser instance and follows Wrapper chains. parseVast
 * takes the first Ad, collects impression and error URLs and hands the Creatives to parseCreative.
 * If the Ad is a Wrapper, it downloads the VASTAdTagURI and calls itself on the reply, up to seven
 * documents in all. Tracking and click-tracking URLs from every level are merged into the same
 * lists, while duration, landing page, media files and companions come only from the level without
 * a VASTAdTagURI. Any failure is logged, and what was collected so far is kept.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using System;

namespace PridaDex
{
    public class VastParser
    {
        /// <summary>
        /// Counts parseVast calls on this instance, recursive ones included. It is never reset, so
        /// a second top-level parse starts from the earlier count.
        /// </summary>
        private int iterations;
        public List<string> impressionUrl { get; set; }
        public List<string> errorUrl { get; set; }
        public InLineVideo inLineVideo { get; set; }

        public VastParser()
        {
            iterations = 0;
            impressionUrl = new List<string>();
            errorUrl = new List<string>();
            inLineVideo = new InLineVideo();           
        }

        /// <summary>
        /// Appends to the existing lists rather than replacing them; lists set to null are
        /// recreated first so the Add calls below work. The counter rises before anything else, so
        /// even a document that fails to load counts toward the limit.
        /// </summary>
        public void parseVast(string vastXml)
        {
            iterations++;

            if (impressionUrl == null)
            {
                impressionUrl = new List<string>();
            }

            if (errorUrl == null)
            {
                errorUrl = new List<string>();
            }

            try
            {
                XmlDocument xdoc = new XmlDocument();
                // With no resolver, LoadXml fetches no external DTD or entity that the document
                // refers to.
                xdoc.XmlResolver = null;
                xdoc.LoadXml(vastXml);

                // Nothing is read without a VAST element. Only the first Ad element is used, and
                // its first child node is taken as the InLine or Wrapper body.
                XmlNodeList vastNodes = xdoc.GetElementsByTagName("VAST");
                XmlNode vastNode = null;
                if (vastNodes.Count > 0)
                {
                    vastNode = vastNodes[0];
                }

                if (vastNode != null)
                {
                    XmlNodeList adNodes = xdoc.GetElementsByTagName("Ad");

                    if (adNodes.Count > 0)
                    {
                        XmlNode innerAdNode = adNodes[0];

                        XmlNode mainNode = innerAdNode.FirstChild;

                        // The tag URI is read before the main loop so that parseCreative, called
                        // from that loop, already knows whether this level is a wrapper, whatever
                        // order the children come in. It stays "" for an InLine body.
                        string vastTagUri = "";
                        if (mainNode.Name == "Wrapper")
                        {
                            XmlNodeList childNodes = mainNode.ChildNodes;
                            foreach (XmlNode node1 in childNodes)
                            {
                                if (node1.Name == "VASTAdTagURI")
                                {
                                    vastTagUri = node1.InnerText;
                                }
                            }
                        }

                        XmlNodeList nodeList = mainNode.ChildNodes;
                        // This level's URLs are added before the next document is fetched, so
                        // outer tracking URLs come before inner ones in each list.
                        foreach (XmlNode node1 in nodeList)
                        {
                            switch (node1.Name)
                            {
                                case "Impression":
                                    impressionUrl.Add(node1.InnerText);
                                    break;
                                case "Error":
                                    errorUrl.Add(node1.InnerText);
                                    break;
                                case "Creatives":
                                    parseCreative(node1.OuterXml, vastTagUri);
                                    break;
                            }
                        }

                        // The check follows the increment made on entry: calls 1 to 6 may fetch
                        // another document and call 7 stops, so there are at most seven documents
                        // and six hops. DownloadString blocks the calling thread for each hop, and
                        // a failed download ends in the catch below.
                        if (vastTagUri.Length > 0 && iterations < 7)
                        {
                            string response;
                            using (WebClient webClient = new WebClient())
                            {
                                response = webClient.DownloadString(vastTagUri);
                            }
                            parseVast(response);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A parse or download error, or a missing attribute in parseCreative, ends this
                // level and every deeper one. Data from earlier levels stays, and the caller sees
                // no exception.
                Utils.SetLogs("Error in parsing video ad: " + e.Message, CentralAdManager.LogLevel.Warning);
            }
        }

        /// <summary>
        /// Reads every Creative in the given Creatives XML into inLineVideo. GetElementsByTagName
        /// finds Creative elements at any depth. Only each one's first child counts: Linear or
        /// CompanionAds, and anything else is skipped. A non-empty vastTagUri marks a wrapper
        /// level, where only tracking URLs, click-tracking URLs and the skip offset are taken.
        /// </summary>
        private void parseCreative(string xmlString, string vastTagUri)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xmlString);

            XmlNodeList list = document.GetElementsByTagName("Creative");
            IEnumerator iterator = list.GetEnumerator();
            while (iterator.MoveNext())
            {
                XmlNode creative = (XmlNode)iterator.Current;
                XmlNode creativeChild = creative.FirstChild;
                if (creativeChild.Name == "Linear")
                {
                    // A skipoffset on any level overwrites the earlier one, so the innermost
                    // level, parsed last, wins. Without the attribute the value is left as it was.
                    if (creativeChild.Attributes["skipoffset"] != null)
                    {
                        inLineVideo.skipOffset = creativeChild.Attributes["skipoffset"].Value;
                    }

                    XmlNodeList innerChildList = creativeChild.ChildNodes;
                    IEnumerator innerIterator = innerChildList.GetEnumerator();
                    while (innerIterator.MoveNext())
                    {
                        XmlNode node = (XmlNode)innerIterator.Current;
                        switch (node.Name)
                        {
                            case "Duration":
                                if (vastTagUri.Length <= 0)
                                {
                                    inLineVideo.duration = node.InnerText;
                                }
                                break;
                            case "TrackingEvents":
                                IEnumerator trackingNodes = node.ChildNodes.GetEnumerator();
                                while (trackingNodes.MoveNext())
                                {
                                    XmlNode node1 = (XmlNode)trackingNodes.Current;

                                    if (node1.Name == "Tracking")
                                    {
                                        // A Tracking element without an event attribute throws
                                        // here, and parseVast catches and logs it. Event names not
                                        // listed are ignored.
                                        switch (node1.Attributes["event"].Value)
                                        {
                                            case "creativeView":
                                                inLineVideo.creativeViewUrl.Add(node1.InnerText);
                                                break;
                                            case "start":
                                                inLineVideo.startUrl.Add(node1.InnerText);
                                                break;
                                            case "midpoint":
                                                inLineVideo.midpointUrl.Add(node1.InnerText);
                                                break;
                                            case "firstQuartile":
                                                inLineVideo.firstQuartileUrl.Add(node1.InnerText);
                                                break;
                                            case "thirdQuartile":
                                                inLineVideo.thirdQuartileUrl.Add(node1.InnerText);
                                                break;
                                            case "complete":
                                                inLineVideo.completeUrl.Add(node1.InnerText);
                                                break;
                                            case "mute":
                                                inLineVideo.muteUrl.Add(node1.InnerText);
                                                break;
                                            case "unmute":
                                                inLineVideo.unmuteUrl.Add(node1.InnerText);
                                                break;
                                            case "pause":
                                                inLineVideo.pauseUrl.Add(node1.InnerText);
                                                break;
                                            case "resume":
                                                inLineVideo.resumeUrl.Add(node1.InnerText);
                                                break;
                                            case "skip":
                                                inLineVideo.skipUrl.Add(node1.InnerText);
                                                break;
                                            case "close":
                                                inLineVideo.closeUrl.Add(node1.InnerText);
                                                break;
                                            case "progress":
                                                inLineVideo.progressUrl.Add(node1.InnerText);
                                                // Requires an offset attribute. Each progress
                                                // tracker overwrites the offset, so with two
                                                // progress events progress holds the second one's
                                                // offset while progressUrl holds both URLs.
                                                inLineVideo.progress = node1.Attributes["offset"].Value;
                                                break;
                                        }
                                    }
                                }
                                break;
                            case "VideoClicks":
                                IEnumerator clickNodes = node.ChildNodes.GetEnumerator();
                                while (clickNodes.MoveNext())
                                {
                                    XmlNode node1 = (XmlNode)clickNodes.Current;
                                    if (node1.Name == "ClickThrough")
                                    {
                                        if (vastTagUri.Length <= 0)
                                        {
                                            inLineVideo.landingPage = node1.InnerText;
                                        }
                                    }
                                    else if (node1.Name == "ClickTracking")
                                    {
                                        inLineVideo.clickTrackingUrl.Add(node1.InnerText);
                                    }
                                }
                                break;
                            case "MediaFiles":
                                // This break leaves only the switch, so later children of Linear
                                // are still read.
                                if (vastTagUri.Length > 0)
                                {
                                    break;
                                }

                                IEnumerator mediaNodes = node.ChildNodes.GetEnumerator();
                                while (mediaNodes.MoveNext())
                                {
                                    XmlNode node1 = (XmlNode)mediaNodes.Current;
                                    // Each child node becomes a Mediafile whose path is its inner
                                    // text. Attribute names match case-sensitively, and unknown
                                    // ones are ignored.
                                    Mediafile mediaFile = new Mediafile();
                                    mediaFile.videoPath = node1.InnerText;
                                    XmlAttributeCollection attrCollection = node1.Attributes;
                                    for (int i = 0; i < attrCollection.Count; i++)
                                    {
                                        switch (attrCollection[i].Name)
                                        {
                                            case "delivery":
                                                mediaFile.delivery = attrCollection[i].Value;
                                                break;
                                            case "type":
                                                mediaFile.type = attrCollection[i].Value;
                                                break;
                                            case "bitrate":
                                                mediaFile.bitrate = attrCollection[i].Value;
                                                break;
                                            case "width":
                                                mediaFile.width = attrCollection[i].Value;
                                                break;
                                            case "height":
                                                mediaFile.height = attrCollection[i].Value;
                                                break;
                                            case "scalable":
                                                mediaFile.scalable = attrCollection[i].Value;
                                                break;
                                            case "maintainAspectRatio":
                                                mediaFile.maintainAspectRatio = attrCollection[i].Value;
                                                break;
                                        }
                                    }

                                    // Only an exact "video/mp4" type is kept; a file with no type
                                    // attribute has type null and is dropped.
                                    if (mediaFile.type == "video/mp4")
                                    {
                                        inLineVideo.media.Add(mediaFile);
                                    }
                                }
                                break;
                        }
                    }
                }
                else if (creativeChild.Name == "CompanionAds")
                {
                    // continue moves on to the next Creative, so companions on wrapper levels are
                    // never read.
                    if (vastTagUri.Length > 0)
                    {
                        continue;
                    }
                    IEnumerator innerChildList = creativeChild.ChildNodes.GetEnumerator();
                    while (innerChildList.MoveNext())
                    {
                        XmlNode node = (XmlNode)innerChildList.Current;
                        if (node.Name == "Companion")
                        {
                            CompanionAds companion = new CompanionAds();
                            // width and height are required: a missing one throws and ends the
                            // parse through parseVast's catch. StaticResource likewise needs
                            // creativeType.
                            companion.width = node.Attributes["width"].Value;
                            companion.height = node.Attributes["height"].Value;

                            IEnumerator innerCompanionChildList = node.ChildNodes.GetEnumerator();
                            while (innerCompanionChildList.MoveNext())
                            {
                                XmlNode node1 = (XmlNode)innerCompanionChildList.Current;
                                switch (node1.Name)
                                {
                                    case "StaticResource":
                                        companion.type = node1.Attributes["creativeType"].Value;
                                        companion.staticResource = node1.InnerText;
                                        break;
                                    case "TrackingEvents":
                                        foreach (XmlNode node2 in node1)
                                        {
                                            if (node2.Name == "Tracking")
                                            {
                                                // Only creativeView tracking is kept for companions.
                                                if (node2.Attributes["event"].Value == "creativeView")
                                                {
                                                    companion.createViewUrl.Add(node2.InnerText);
                                                }
                                            }
                                        }
                                        break;
                                    case "CompanionClickThrough":
                                        companion.landingPage = node1.InnerText;
                                        break;
                                    case "CompanionClickTracking":
                                        companion.clickTrackingUrl.Add(node1.InnerText);
                                        break;
                                }
                            }
                            // A Companion is added even without a StaticResource child; its type
                            // then stays "" and staticResource stays null.
                            inLineVideo.companion.Add(companion);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a subset of the parsed data to the Unity console: impression, error,
        /// creativeView, start and midpoint URLs, duration, landing page, click tracking, media
        /// paths, and companion sizes and resources. Quartile, complete and the other tracking
        /// lists are not shown.
        /// </summary>
        public void printDebug()
        {
            Debug.Log("Impression Url");
            for (int i = 0; i < impressionUrl.Count; i++)
            {
                Debug.Log(impressionUrl[i]);
            }

            Debug.Log("Error Url");
            for (int i = 0; i < errorUrl.Count; i++)
            {
                Debug.Log(errorUrl[i]);
            }

            Debug.Log("CreativeView Url");
            for (int i = 0; i < inLineVideo.creativeViewUrl.Count; i++)
            {
                Debug.Log(inLineVideo.creativeViewUrl[i]);
            }

            Debug.Log("Start Url");
            for (int i = 0; i < inLineVideo.startUrl.Count; i++)
            {
                Debug.Log(inLineVideo.startUrl[i]);
            }

            Debug.Log("Midpoint Url");
            for (int i = 0; i < inLineVideo.midpointUrl.Count; i++)
            {
                Debug.Log(inLineVideo.midpointUrl[i]);
            }

            Debug.Log("Duration: " + inLineVideo.duration);
            Debug.Log("Landing: " + inLineVideo.landingPage);

            Debug.Log("ClickTracking Url");
            for (int i = 0; i < inLineVideo.clickTrackingUrl.Count; i++)
            {
                Debug.Log(inLineVideo.clickTrackingUrl[i]);
            }

            Debug.Log("Media");
            for (int i = 0; i < inLineVideo.media.Count; i++)
            {
                Debug.Log(inLineVideo.media[i].videoPath);
            }

            Debug.Log("Companion");
            for (int i = 0; i < inLineVideo.companion.Count; i++)
            {
                Debug.Log(inLineVideo.companion[i].width + "  " + inLineVideo.companion[i].height);
                Debug.Log(inLineVideo.companion[i].staticResource);
            }
        }

        /// <summary>
        /// Holds the merged result of a parse. Every list starts empty and every string starts as
        /// "", so callers can read or add without null checks. Values stay as raw XML text; a VAST
        /// Duration such as 00:00:15, for example, remains a string.
        /// </summary>
        public class InLineVideo
        {
            /// <summary>
            /// Only video/mp4 files from the non-wrapper level.
            /// </summary>
            public List<Mediafile> media;
            public List<CompanionAds> companion;

            public List<string> creativeViewUrl;
            public List<string> startUrl;
            public List<string> midpointUrl;
            public List<string> firstQuartileUrl;
            public List<string> thirdQuartileUrl;
            public List<string> completeUrl;
            public List<string> muteUrl;
            public List<string> unmuteUrl;
            public List<string> pauseUrl;
            public List<string> resumeUrl;
            public List<string> closeUrl;

            /// <summary>
            /// ClickTracking URLs gathered from every level.
            /// </summary>
            public List<string> clickTrackingUrl;
            
            public string duration;
            public string landingPage;
            /// <summary>
            /// Raw skipoffset text, or "" when no level had one.
            /// </summary>
            public string skipOffset;
            public List<string> skipUrl;
            public List<string> progressUrl;
            /// <summary>
            /// Offset text of the last progress tracker read.
            /// </summary>
            public string progress;

            public InLineVideo()
            {
                media = new List<Mediafile>();
                companion = new List<CompanionAds>();
                
                creativeViewUrl = new List<string>();
                startUrl = new List<string>();
                midpointUrl = new List<string>();
                firstQuartileUrl = new List<string>();
                thirdQuartileUrl = new List<string>();
                completeUrl = new List<string>();
                muteUrl = new List<string>();
                unmuteUrl = new List<string>();
                pauseUrl = new List<string>();
                resumeUrl = new List<string>();
                closeUrl = new List<string>();

                clickTrackingUrl = new List<string>();
                skipOffset = "";
                progress = "";
                skipUrl = new List<string>();
                progressUrl = new List<string>();

                landingPage = "";
                duration = "";
            }
        }

        /// <summary>
        /// One companion banner from the non-wrapper level. staticResource is the only field not
        /// initialised, so it stays null until a StaticResource child sets it.
        /// </summary>
        public class CompanionAds
        {
            public string width;
            public string height;
            public string staticResource;
            public string type;

            /// <summary>
            /// creativeView tracking URLs only; other companion events are not kept.
            /// </summary>
            public List<string> createViewUrl;

            public List<string> clickTrackingUrl;
            public string landingPage;

            public CompanionAds()
            {
                clickTrackingUrl = new List<string>();
                createViewUrl = new List<string>();

                height = "";
                width = "";
                landingPage = "";
                type = "";
            }
        }

        /// <summary>
        /// One MediaFile entry. Each attribute field stays null when the element lacks that
        /// attribute, and videoPath holds the element's inner text.
        /// </summary>
        public class Mediafile
        {
            public string delivery;
            public string type;
            public string bitrate;
            public string width;
            public string height;
            public string scalable;
            public string maintainAspectRatio;
            public string videoPath;
        }
    }
}

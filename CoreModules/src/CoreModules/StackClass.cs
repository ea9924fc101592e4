/*
 * Steps a cursor through an element's following sibling XmlElements, skipping non-element nodes,
 * and restarts at the starting element up to loopCount extra times. For example, with loopCount 1
 * and siblings A and B, calls to Next starting at A move to B, A, B and then return false. Next
 * records the previous position in Last and clears Updated.
 */
using System.Xml;

namespace CoreModules {
    public class StackClass {
        public StackClass(XmlElement element, int loopCount, string testName) {
            m_element = element;
            m_first = element;
            m_loopCount = loopCount;
            m_testName = testName;
            m_count = 0;
        }

        /// <summary>
        /// Returns false only when the siblings are used up and no restarts remain. In that case
        /// Element is null.
        /// </summary>
        public bool Next() {
            bool bStatus = true;
            m_updated = false;
            m_last = m_element;
            if (m_element != null) {
                var ele = m_element.NextSibling;
                while (ele != null) {
                    if ((ele as XmlElement) != null) {
                        break;
                    }
                    ele = ele.NextSibling;
                }
                m_element = ele as XmlElement;
            }
            // m_count counts the restarts already made, so the elements are walked loopCount + 1
            // times in all.
            if (m_element == null) {
                if (m_loopCount > m_count) {
                    m_count += 1;
                    m_element = m_first;
                } else {
                    m_element = null;
                }
                if (m_element == null) {
                    bStatus = false;
                }
            }
            return bStatus;
        }
        private XmlElement m_element;
        public XmlElement Element {
            get {
                return m_element;
            }
            // A value assigned here changes only where Next continues from. A restart still
            // returns to the element given to the constructor.
            set {
                m_element = value;
            }
        }

        private XmlElement m_last;
        public XmlElement Last {
            get {
                return m_last;
            }
            set {
                m_last = value;
            }
        }
        XmlElement m_first;
        int m_loopCount;
        int m_count;
        /// <summary>
        /// Reports the number of restarts made so far, not the configured limit.
        /// </summary>
        public int LoopCount {
            get {
                return m_count;
            }
        }

        string m_testName;
        public string TestName {
            get {
                return m_testName;
            }
        }
        bool m_updated;
        public bool Updated {
            get {
                return m_updated;
            }
            set {
                m_updated = value;
            }
        }
    }

}

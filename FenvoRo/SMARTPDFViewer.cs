/*
 * Shows a PDF or a single image inside a scrolling WPF viewer and lets mouse, pen and touch
 * contacts draw or erase freehand ink over its pages. Mouse and stylus overrides turn raw input
 * into down, move and up calls tagged with a pointer id, and these calls are routed to pen or
 * eraser handlers by the current annotation type. Those handlers keep per-pointer state in
 * dictionaries and store strokes in a page-keyed table of FreeHandAnnot objects. The same table is
 * written into the document when it is saved, redrawn after zoom or resize, and cleared when the
 * document closes. Zoom changes go through a dispatcher-queued handler that rescales ink by the
 * ratio between the new zoom and the previous one.
 */
using pdftron.Common;
using pdftron.PDF;
using pdftron.PDF.Annots;
using pdftron.SDF;
using VellaNia;
using VellaNia.Model;
using SMARTInkBase.SBSDK;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;
using ViewerSBSDKUtilities;

namespace FenvoRo
{
    internal class SMARTPDFViewer : PDFViewWPF
    {
        #region Events

        /// <summary>
        /// Raised with the current page number and the total page count whenever the base viewer
        /// reports a page change.
        /// </summary>
        public event PageChangeHandler OnPageChange;
        /// <summary>
        /// Raised with the absolute zoom factor from GetZoom, not with a ratio.
        /// </summary>
        public event ZoomChangeHandler OnZoomChange;
        /// <summary>
        /// Raised with a ViewerErrors code and a message when opening or saving fails in
        /// OpenDocument.
        /// </summary>
        public event ErrorHandler OnLibraryError;

        #endregion

        #region Fields
        /// <summary>
        /// The annotation type in effect right now. OnStylusDown can switch it to Eraser for one
        /// stroke without touching the user's choice.
        /// </summary>
        private AnnotType _annotationType = AnnotType.Other;
        /// <summary>
        /// The annotation type the user picked. It is copied back into _annotationType on each real
        /// mouse down and on each stylus down that is not an eraser-end contact.
        /// </summary>
        private AnnotType _selectedAnnotationType = AnnotType.Other;

        /// <summary>
        /// Maps a pointer id to the page its current pen stroke began on. A stroke stays tied to
        /// that page even if the contact drifts onto another page.
        /// </summary>
        private readonly Dictionary<int, int> _cur_pen_page = new Dictionary<int, int>();
        /// <summary>
        /// Maps a pointer id to whether a pen stroke is in progress. DoPenDown sets it, DoPenUp
        /// clears it, and DoPenMove ignores the pointer unless it is set.
        /// </summary>
        private readonly Dictionary<int, bool> _is_start_ink = new Dictionary<int, bool>();
        /// <summary>
        /// Maps a pointer id to whether that contact is erasing. It is set only when the touched
        /// page already has strokes.
        /// </summary>
        private readonly Dictionary<int, bool> _is_erasing = new Dictionary<int, bool>();
        /// <summary>
        /// The page the last eraser-down landed on. It is a single value shared by every eraser
        /// contact, not one per pointer.
        /// </summary>
        protected int _cur_erasing_page = 0;
        /// <summary>
        /// The document this class opened, kept alongside the viewer's own GetDoc so that saving
        /// and copying work on the same instance.
        /// </summary>
        private PDFDoc m_pdfdoc = null;
        private HashSet<InkBase> _modifiedStrokes = new HashSet<InkBase>();
        /// <summary>
        /// One eraser cursor adorner per pointer id. It is created on the first eraser-down and
        /// removed on eraser-up.
        /// </summary>
        private Dictionary<int, EraserAdorner> _eraserAdorners = new Dictionary<int, EraserAdorner>();
        private string m_openedFilename = null;

        /// <summary>
        /// The table used for storing freehand markup (rather than simple type yet ad-hoc object).
        /// key is the page number, (int)
        /// value is an object of type FreeHandAnnot.
        /// </summary> 
        public Hashtable _freehand_markup = null;

        /// <summary>
        /// Registers the standard security handler with the PDF library
        /// </summary>
        public SMARTPDFViewer()
        {
            // The handler is registered with a process-wide singleton under the name "Standard",
            // so every construction registers it again on the same manager.
            pdftron.SDF.CreateDelegate myDelegate = new pdftron.SDF.CreateDelegate(MySecurityHandler.Create);
            pdftron.SDF.SecurityManagerSingleton.Instance().RegisterSecurityHandler("Standard", new pdftron.SDF.SecurityDescriptor("Standard Security", myDelegate));
            this.CurrentPageNumberChanged += new RoutedEventHandler(SMARTPDFViewer_CurrentPageNumberChanged);
            this.CurrentZoomChanged += new RoutedEventHandler(SMARTPDFViewer_CurrentZoomChanged);
            // Starts with a default tool. Its pen color, pen width and eraser width are read each
            // time a stroke or an erase begins.
            currentTool = new ViewerInkTool();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns true only when a document was opened and handed to the viewer. Every failure
        /// path reports through OnLibraryError and returns false.
        /// </summary>
        public bool OpenDocument(string filename)
        {
            PDFDoc newDoc = null;
            try
            {
                // The old document is captured before SetDoc replaces it and is disposed only
                // after the new one is in place.
                PDFDoc prevDoc = GetDoc();
                try
                {
                    // Files the PDF library cannot open as a PDF fall through to OpenImage, which
                    // wraps an image in a one-page PDF.
                    newDoc = new PDFDoc(filename);
                }
                catch (Exception)
                {
                    // until this time, newDoc could not be opened as PDF (that quick test isn't 
                    // infallible), thus we attempt to load it as image 
                    newDoc = OpenImage(filename);

                    if (newDoc == null)
                    {
                        // The ACL check only decides which error code is reported. A file whose
                        // ACL cannot be read counts as readable here.
                        if (!IsReadPermissionGranted(filename))
                        {
                            OnLibraryError(ViewerErrors.ERROR_SECURITY, "Security error with file: " + filename);
                        }
                        else
                        {
                            OnLibraryError(ViewerErrors.ERROR_OPEN_FILE, "Failed to open: " + filename);
                        }
                        return false;
                    }
                }


                // Encrypted documents must pass the registered security handler. On failure the
                // new document is disposed and the viewer keeps the previous one.
                if (!newDoc.InitSecurityHandler())
                {
                    newDoc.Dispose();
                    if (OnLibraryError != null)
                        OnLibraryError(ViewerErrors.ERROR_SECURITY, "Security error with file: " + filename);

                    return false;
                }

                SetPagePresentationMode(PagePresentationMode.e_single_continuous);
                SetPageViewMode(PageViewMode.e_fit_width);
                //Set the Background for the image Viewer to Gray
                SetBackgroundColor(Colors.Gray);

                // Documents with more than 2000 pages are shown one page at a time instead of in a
                // continuous scroll.
                if (newDoc.GetPageCount() > 2000)
                    SetPagePresentationMode(PagePresentationMode.e_single_page);
                SetDoc(newDoc);
                m_pdfdoc = newDoc;
                m_openedFilename = filename;

                if (prevDoc != null) prevDoc.Dispose();
            }
            catch (Exception)
            {
                // The new document is disposed only if the viewer did not already take ownership
                // of it through SetDoc. m_pdfdoc is then resynced to whatever the viewer holds.
                if (newDoc != null && newDoc != GetDoc())
                    newDoc.Dispose();
                m_pdfdoc = GetDoc();
                if (OnLibraryError != null)
                    OnLibraryError(ViewerErrors.ERROR_SECURITY, "Security error with file: " + filename);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a one-page PDF whose single page holds the image scaled to 612 or 792 points.
        /// Returns null if the image or any PDF call throws.
        /// </summary>
        public PDFDoc OpenImage(string filename)
        {
            try
            {

                PDFDoc newDoc = new PDFDoc();
                ElementBuilder eb = new ElementBuilder();
                ElementWriter ew = new ElementWriter();
                pdftron.PDF.Page pg = newDoc.PageCreate();
                ew.Begin(pg);
                Image image = Image.Create(newDoc, filename);
                pdftron.PDF.Rect crop = new pdftron.PDF.Rect();

                pdftron.PDF.Rect imageRect = new pdftron.PDF.Rect(0, 0, image.GetImageWidth(), image.GetImageHeight());
                double ratio;
                // A portrait image is scaled so its height becomes 792 points. For a 1700x2200
                // image the ratio is 2200/792≈2.778, which gives a 612x792 page. Landscape and
                // square images are scaled so their width becomes 612 points; 3000x2000 gives
                // ratio≈4.902 and a page of about 612x408.
                if ((imageRect.Height() / imageRect.Width()) > 1)
                {
                    // Portrait
                    // Set it to letter size
                    ratio = imageRect.Height() / 792;
                }
                else
                {
                    // Landscape
                    // Set it to letter size
                    ratio = imageRect.Width() / 612;
                }
                // The crop rectangle starts at 0,0, so only its upper corner needs setting. It is
                // used for both the crop box and the media box, so the page is exactly the scaled
                // image size.
                crop.x2 = imageRect.x2 / ratio;
                crop.y2 = imageRect.y2 / ratio;
                pg.SetCropBox(crop);
                pg.SetMediaBox(crop);

                Int32 width = (Int32)(crop.Width());
                Int32 height = (Int32)(crop.Height());
                Int32 x = 0;
                Int32 y = 0;
                // The matrix stretches the unit-square image to width by height points, with its
                // origin at the page's lower-left corner.
                Element element = eb.CreateImage(image, new Matrix2D(width, 0, 0, height, x, y));
                ew.WritePlacedElement(element);
                //Close ElementWriter
                ew.End();
                newDoc.PagePushBack(pg);
                return newDoc;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes all in-memory ink into m_pdfdoc's pages and saves to filename. Returns false if
        /// no document is open or if writing or saving throws.
        /// </summary>
        public bool SaveDocumentAs(string filename)
        {
            if (m_pdfdoc != null)
            {
                // The document stays locked while annotations are written and saved. Both the
                // success path and the catch path unlock it.
                m_pdfdoc.Lock();
                try
                {
                    if (_freehand_markup != null)
                    {
                        foreach (DictionaryEntry entry in _freehand_markup)
                        {
                            int page_num = (int)entry.Key;
                            Page page = m_pdfdoc.GetPage(page_num);
                            if (page != null)
                            {
                                FreeHandAnnot freehand_markup = (FreeHandAnnot)entry.Value;
                                // The last argument is true here and false in CreateTempPDFDoc.
                                freehand_markup.WriteAnnotsToPDFPage(this, page, true);
                            }
                        }

                        //We sould also clear the _free_hand_markup hashtable, so we can 
                        //run this function more than once.                   
                        _freehand_markup = null;

                        //Draw the annotations immediately when necessary                    
                        Update();
                    }

                    //Call native save function.
                    m_pdfdoc.Save(
                                    filename,
                                    SDFDoc.SaveOptions.e_remove_unused);
                }
                catch (Exception)
                {
                    //unlock the document
                    m_pdfdoc.Unlock();
                    return false;
                }
                //unlock the document
                m_pdfdoc.Unlock();

                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Returns a separate PDFDoc that holds the current document plus the ink, also saved to
        /// fileName, and leaves m_pdfdoc and _freehand_markup untouched. The caller owns the
        /// returned document. Returns null if no document is open or any step fails.
        /// </summary>
        public PDFDoc CreateTempPDFDoc(string fileName)
        {
            bool bErrorOccured = false;
            PDFDoc tempDoc = null;
            if (m_pdfdoc != null)
            {
                byte[] bytes = null;
                try
                {
                    // The first attempt makes an in-memory copy. If that save throws, the copy is
                    // made by saving m_pdfdoc to fileName on disk and reopening it.
                    bytes = m_pdfdoc.Save(
                                     SDFDoc.SaveOptions.e_remove_unused);
                }
                catch (Exception)
                {
                    bErrorOccured = true;
                }

                if (bErrorOccured)
                {
                    try
                    {
                        //Call native save function.
                        m_pdfdoc.Save(
                                        fileName,
                                        SDFDoc.SaveOptions.e_remove_unused);

                        //load file to doc
                        tempDoc = new PDFDoc(fileName);
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    if (bytes != null)
                    {
                        // The copy is built from the saved bytes, so the annotations written below
                        // go into it and not into the viewer's document.
                        tempDoc = new PDFDoc(bytes, bytes.Count());
                    }


                }

                // This happens when both the in-memory and the on-disk attempts failed, or when
                // the in-memory save returned no bytes.
                if (tempDoc == null)
                    return null;
                //lock the document
                tempDoc.Lock();
                try
                {
                    if (_freehand_markup != null)
                    {
                        foreach (DictionaryEntry entry in _freehand_markup)
                        {
                            int page_num = (int)entry.Key;
                            Page page = tempDoc.GetPage(page_num);
                            if (page != null)
                            {
                                FreeHandAnnot freehand_markup = (FreeHandAnnot)entry.Value;
                                // Ink is written to the copy's pages by the same page numbers used
                                // as keys in _freehand_markup.
                                freehand_markup.WriteAnnotsToPDFPage(this, page, false);
                            }
                        }
                    }

                    //Call native save function.
                    tempDoc.Save(
                                    fileName,
                                    SDFDoc.SaveOptions.e_remove_unused);
                }
                catch (Exception)
                {
                    //unlock the document
                    tempDoc.Unlock();
                    // On failure the copy is disposed, so a null return never leaves an open
                    // document behind.
                    tempDoc.Dispose();
                    return null;
                }
                //unlock the document
                tempDoc.Unlock();
                return tempDoc;
            }

            return null;
        }
        /// <summary>
        /// Ink is cleared from the canvas and the table before the viewer closes the document.
        /// </summary>
        public void CloseDocument()
        {
            ResetDocumentInk();
            CloseDoc();
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Returns false only if the file's ACL has an explicit or inherited Deny rule whose rights
        /// include every Read flag. Allow rules are not examined.
        /// </summary>
        private bool IsReadPermissionGranted(string filename)
        {
            bool bPermissionGranted = true;
            FileSecurity fileSecurity;

            try
            {
                fileSecurity = File.GetAccessControl(filename);
            }
            catch (Exception)
            {
                return bPermissionGranted;
            }
            foreach (FileSystemAccessRule rule in fileSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier)))
            {
                if (rule != null && rule.FileSystemRights.HasFlag(FileSystemRights.Read) && rule.AccessControlType == AccessControlType.Deny)
                {
                    bPermissionGranted = false;
                    break;
                }
            }
            return bPermissionGranted;
        }
        #endregion

        #region overriden functions
        /// <summary>
        /// A resize that leaves the zoom equal to the last zoom handled by the zoom-change handler
        /// redraws ink at ratio 1.0, so strokes are repositioned without rescaling. When the zoom
        /// did change, the queued zoom handler does the redraw.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // dumb cheat to make sure lines are being redrawn               
            double zoom = GetZoom();

            if (previousZoom == zoom)
            {
                // Update the ink when its just a smart notebook resize
                RedrawAnnotations(1.0);
            }
        }

        /// <summary>
        /// After the base viewer applies wheel zoom, a zoom outside ViewerConstants' allowed range
        /// is clamped to 0.25 if it fell below ZMin and to 5 otherwise. Clamping goes through this
        /// class's SetZoom, which queues the zoom handler.
        /// </summary>
        protected override void OnContentMouseWheel(object obj, MouseWheelEventArgs e)
        {
            base.OnContentMouseWheel(obj, e);
            //check its within acceptable range
            if (!ViewerConstants.AllowedZoom(GetZoom() * 100))
            {
                if (GetZoom() * 100 < (double)ViewerConstants.ZoomSteps.ZMin)
                {
                    SetZoom(.25);
                }
                else
                {
                    SetZoom(5);
                }
            }
            else
            {
                // The handler runs later on the dispatcher. It raises OnZoomChange again, so
                // listeners can be notified twice for one wheel step.
                Dispatcher.BeginInvoke(new RoutedEventHandler(SMARTPDFViewer_CurrentZoomChanged), null, null);

                if (OnZoomChange != null)
                    OnZoomChange(GetZoom());
            }
        }
        #endregion

        #region Event Handler
        private void SMARTPDFViewer_CurrentPageNumberChanged(object sender, RoutedEventArgs e)
        {
            if (OnPageChange != null)
                OnPageChange(CurrentPageNumber, GetPageCount());
        }

        /// <summary>
        /// Declared without override, so only calls made through this class's type reach it. After
        /// the base zoom it queues the zoom handler so ink is rescaled.
        /// </summary>
        public void SetZoom(double zoom)
        {
            base.SetZoom(zoom);
            Dispatcher.BeginInvoke(new RoutedEventHandler(SMARTPDFViewer_CurrentZoomChanged), null, null);
        }
        #endregion
        /// <summary>
        /// Zero until the first zoom-change handler run. Each run leaves it at the zoom that was
        /// just handled.
        /// </summary>
        private double previousZoom;
        private void SMARTPDFViewer_CurrentZoomChanged(object sender, RoutedEventArgs e)
        {
            double zoom = GetZoom();
            // The ink is rescaled by the change since the last handled zoom, not by the absolute
            // zoom. Going 1.0→1.5→0.75 redraws with ratios 1.5 and then 0.5.
            double zoomRatio = zoom / previousZoom;
            if (OnZoomChange != null)
                OnZoomChange(zoom);

            if (zoomRatio != 1.0)
                RedrawAnnotations(zoomRatio);

            previousZoom = zoom;
        }

        /// <summary>
        /// Any ViewMode other than FIT_WIDTH falls back to fit-page.
        /// </summary>
        public void ZoomFit(ViewMode viewMode)
        {
            PageViewMode pageViewMode = PageViewMode.e_fit_page;
            switch (viewMode)
            {
                case ViewMode.FIT_PAGE:
                    pageViewMode = PageViewMode.e_fit_page;
                    break;
                case ViewMode.FIT_WIDTH:
                    pageViewMode = PageViewMode.e_fit_width;
                    break;
            }
            SetPageViewMode(pageViewMode);
            // forces the Page Layout to re-calculate
            UpdatePageLayout();

            if (OnZoomChange != null)
                OnZoomChange(GetZoom());

        }

        /// <summary>
        /// Switches between continuous facing pages and continuous single pages, then relays out
        /// and reports the resulting zoom.
        /// </summary>
        public void ZoomSetFacing(bool bSetFacing)
        {
            if (bSetFacing)
                SetPagePresentationMode(PagePresentationMode.e_facing_continuous);
            else
                SetPagePresentationMode(PagePresentationMode.e_single_continuous);

            // forces the Page Layout to re-calculate
            UpdatePageLayout();

            if (OnZoomChange != null)
                OnZoomChange(GetZoom());
        }
        #region annotations



        /// <summary>
        /// Setting this updates both the effective and the selected type. Pointer switches the
        /// viewer to panning, and Pen or Eraser to annotation editing. Any other value leaves the
        /// tool mode as it was.
        /// </summary>
        public AnnotType AnnotationType
        {
            get { return _annotationType; }
            set
            {
                _annotationType = _selectedAnnotationType = value;
                if (_annotationType == AnnotType.Pointer)
                    SetToolMode(ToolMode.Pan);
                else if (_annotationType == AnnotType.Pen || _annotationType == AnnotType.Eraser)
                    SetToolMode(ToolMode.Annotation_Edit);
            }
        }



        public int EraserWidth { get; set; }
        public Color PenColor { get; set; }
        public int PenWidth { get; set; }

        #region Interface

        /// <summary>
        /// The tool is stored before the type is set, so the next down event already reads the new
        /// pen and eraser settings.
        /// </summary>
        public void SBSDKConnector_SBToolChange(AnnotType annotType, ViewerInkTool tool)
        {
            //If the tool type changed add a function to change the settings.
            //For pen you want to define set pen using pen settings, for eraser, you want to define that the pen type is erase.
            //When you call these functions you want to set the type that way when the first interaction occurs with the mouse, touch, or pen, you will already be in the correct state
            //to start the annotation interaction.
            currentTool = tool;
            this.AnnotationType = annotType;
        }


        /// <summary>
        /// Pointer id 0 is used for the mouse and StylusDevice.Id for stylus input. Types other
        /// than Pen and Eraser are ignored here and in the move and up calls.
        /// </summary>
        public void DoAnnotationDown(int pointId, double x, double y)
        {
            if (_annotationType == AnnotType.Pen)
                DoPenDown(pointId, x, y);
            else if (_annotationType == AnnotType.Eraser)
                DoEraserDown(pointId, x, y);
        }

        public void DoAnnotationMove(int pointId, double x, double y)
        {
            if (_annotationType == AnnotType.Pen)
                DoPenMove(pointId, x, y);
            else if (_annotationType == AnnotType.Eraser)
                DoEraserMove(pointId, x, y);
        }

        public void DoAnnotationUp(int pointId, double x, double y)
        {
            if (_annotationType == AnnotType.Pen)
                DoPenUp(pointId, x, y);
            else if (_annotationType == AnnotType.Eraser)
                DoEraserUp(pointId, x, y);
        }

        #region annotation type specific functions
        /// <summary>
        /// Starts a stroke for pointerId on the page under (x, y), a point in view coordinates.
        /// originalStrokeId is passed through to FreeHandAnnot.AddStroke.
        /// </summary>
        public void DoPenDown(int pointId, double x, double y, int originalStrokeId = -1)
        {
            if (_annotationType != AnnotType.Pen) return;
            int page = GetPageNumberFromScreenPt(x, y);
            if (page < 1)
                return;
            //save the current page so if its a multitouch and the finger is dragged off the side of the document we are still acting on the same page
            if (_cur_pen_page.ContainsKey(pointId))
                _cur_pen_page[pointId] = page;
            else
                _cur_pen_page.Add(pointId, page);

            // The table is created lazily, so it stays null until the first stroke after
            // construction or after a save.
            if (_freehand_markup == null)
            {
                _freehand_markup = new Hashtable();
            }
            FreeHandAnnot freehand_markup;
            // the specific page is not found in the Hashtable yet , create an entry
            if (!_freehand_markup.ContainsKey(page))
            {
                freehand_markup = new FreeHandAnnot(GetCanvas());
                _freehand_markup.Add(page, freehand_markup);
            }
            // a freehand annotation is already there in the page, so just append the current stroke
            else
            {
                freehand_markup = (FreeHandAnnot)_freehand_markup[page];
            }

            //remove any active stroke with the same id, should never find one
            freehand_markup.RemoveActiveStroke(pointId);
            PenColor = currentTool.PenColor;
            PenWidth = currentTool.PenWidth;
            // The width is scaled by the current zoom. A pen width of 3 at zoom 2 gives a 6-unit
            // stroke on the canvas.
            AnnotStroke gstroke = new AnnotStroke(PenColor, PenWidth * GetZoom()); 
            freehand_markup.AddStroke(gstroke, originalStrokeId);
            freehand_markup.AddActiveStroke(pointId, gstroke);

            freehand_markup.PageNum = page;

            //now the ink acetate library is used to handle the ink
            gstroke.InkComponent.AddToCanvas(GetCanvas());
            // The canvas point is offset by the scroll position. At scroll (0, 400), view point
            // (100, 50) becomes (100, 450).
            gstroke.InkComponent.AddPoint(new InkPoint(x + GetHScrollPos(), y + GetVScrollPos()));



            //grab the page points
            ConvScreenPtToPagePt(ref x, ref y, page);

            //also add the page point to the annotation to serialize to the pdf on save
            gstroke.AddPagePoint(new System.Windows.Point(x, y));
            // Only after this flag is set will DoPenMove and DoPenUp act on this pointer.
            if (_is_start_ink.ContainsKey(pointId))
                _is_start_ink[pointId] = true;
            else
                _is_start_ink.Add(pointId, true);
        }

        /// <summary>
        /// Adds a point to pointerId's active stroke. Moves that land off every page or on a
        /// different page from the stroke's start are dropped, not clipped.
        /// </summary>
        public void DoPenMove(int pointId, double x, double y)
        {
            bool b_start_ink = false;
            //if not in middle of an ink, do nothing
            if (!_is_start_ink.TryGetValue(pointId, out b_start_ink) || !b_start_ink)
                return;

            int page = GetPageNumberFromScreenPt(x, y);

            if (page < 1)
                return; //off a page, do nothing

            //get the page we were erasing on if this is a multitouch event
            int first_touched_page;
            if (!_cur_pen_page.TryGetValue(pointId, out first_touched_page) ||
                    first_touched_page < 1)
            {
                _cur_pen_page.Add(pointId, page);
                first_touched_page = page;
            }

            if (first_touched_page != page)
            {
                //in a multitouch if we drag off the current page then keep the ink being drawn on that page
                //basically we just dont do anything
                return;
            }

            //get the freehand and ink acetate points ready
            FreeHandAnnot freehand_markup = null;
            if (_freehand_markup != null && _freehand_markup.ContainsKey(first_touched_page))
            {
                freehand_markup = (FreeHandAnnot)_freehand_markup[first_touched_page];
            }

            //Add any gestures to the pervious stroke
            if (freehand_markup != null) //shouldnt ever be null but just in case
            {
                AnnotStroke gstroke = freehand_markup.GetActiveStroke(pointId);
                if (gstroke != null)
                {
                    // now the ink handling is left to ink acetate library                   
                    if (gstroke.InkComponent.AddPoint(new InkPoint(x + GetHScrollPos(), y + GetVScrollPos())))
                        gstroke.InkComponent.AddToCanvas(GetCanvas());

                    //grab the page points
                    ConvScreenPtToPagePt(ref x, ref y, first_touched_page);

                    //also add the page point to the annotation to serialize to the pdf on save                                        
                    gstroke.AddPagePoint(new System.Windows.Point(x, y));

                }
            }
        }

        /// <summary>
        /// Ends pointerId's stroke. The in-progress flag is cleared first, so a repeated up for the
        /// same pointer does nothing.
        /// </summary>
        public void DoPenUp(int pointId, double x, double y)
        {
            bool b_start_ink = false;
            if (!_is_start_ink.TryGetValue(pointId, out b_start_ink) || !b_start_ink)
                return;  //if not in middle of an ink, then return.
            else
                _is_start_ink[pointId] = false;


            int page = GetPageNumberFromScreenPt(x, y);

            //get the page we were erasing on if this is a multitouch event
            int first_touched_page;
            if (!_cur_pen_page.TryGetValue(pointId, out first_touched_page) || first_touched_page < 1)
            {
                if (page < 1)
                {
                    Trace.WriteLine(pointId, "SMARTPDFViewCtrl::DoPenUp - Fatal Error: No pointPenPage");
                    return;
                }
                _cur_pen_page.Add(pointId, page);
                first_touched_page = page;
            }


            //get the freehand and ink acetate points ready
            FreeHandAnnot freehand_markup = null;
            if (_freehand_markup != null && _freehand_markup.ContainsKey(first_touched_page))
            {
                freehand_markup = (FreeHandAnnot)_freehand_markup[first_touched_page];
            }

            // When the contact lifts off the page or on another page, the stroke is closed without
            // its last point through FinishCurrentStrokeWithUnusual.
            if (page < 1)
            {
                //the stroke was touched off the page, so still complete the stroke
                if (freehand_markup != null)
                    FinishCurrentStrokeWithUnusual(freehand_markup, pointId);
                return;
            }

            if (first_touched_page != page)
            {
                //in a multitouch if we drag off the current page then keep the ink being drawn on that page
                //basically we just dont do anything
                if (freehand_markup != null)
                    FinishCurrentStrokeWithUnusual(freehand_markup, pointId);
                return;
            }

            //Add any gestures to the pervious stroke
            if (freehand_markup != null) //shouldnt ever be null but just in case
            {
                AnnotStroke gstroke = freehand_markup.GetActiveStroke(pointId);
                if (gstroke != null)
                {
                    //add the last point and complete the stroke
                    InkPoint ip = new InkPoint(x + GetHScrollPos(), y + GetVScrollPos());
                    // The final point is both appended and passed to CompleteStroke. It is also
                    // recorded in page coordinates before the active-stroke entry is removed.
                    gstroke.InkComponent.AddPoint(ip);
                    gstroke.InkComponent.CompleteStroke(ip);
                    //grab the page points
                    ConvScreenPtToPagePt(ref x, ref y, first_touched_page);

                    //also add the page point to the annotation to serialize to the pdf on save                                        
                    gstroke.AddPagePoint(new System.Windows.Point(x, y));

                    freehand_markup.RemoveActiveStroke(pointId);
                }
            }
        }

        /// <summary>
        /// The active-stroke entry is removed even if no stroke was found, so the pointer id is
        /// free for its next down.
        /// </summary>
        private void FinishCurrentStrokeWithUnusual(FreeHandAnnot annot, int pointId)
        {
            if (annot == null)
                return;
            AnnotStroke stroke = annot.GetActiveStroke(pointId);
            annot.RemoveActiveStroke(pointId);
            if (stroke != null)
                stroke.CompleteCurrentStroke();
        }



        /// <summary>
        /// Begins erasing only if the page under the contact already holds strokes. Otherwise no
        /// erasing flag is set, and the move and up calls for this pointer do nothing.
        /// </summary>
        public void DoEraserDown(int pointId, double x, double y)
        {
            if (_annotationType != AnnotType.Eraser)
                return;

            _cur_erasing_page = GetPageNumberFromScreenPt(x, y);

            if (_cur_erasing_page < 1)
                return;

            if (_freehand_markup != null && _freehand_markup.ContainsKey(_cur_erasing_page))
            {
                FreeHandAnnot freehand_markup = (FreeHandAnnot)_freehand_markup[_cur_erasing_page];

                if (!freehand_markup.HasStrokes())
                    return;

                //start the eraser, set flags so we can check states for multitouch
                if (_is_erasing.ContainsKey(pointId))
                    _is_erasing[pointId] = true;
                else
                    _is_erasing.Add(pointId, true);

                EraserAdorner eAdorner;
                // An existing adorner for this pointer is reused, so its width stays at the value
                // read when it was created.
                if (_eraserAdorners.ContainsKey(pointId))
                {
                    eAdorner = _eraserAdorners[pointId];
                }
                else
                {
                    eAdorner = new EraserAdorner(this, pointId);
                    eAdorner.EraserWidth = currentTool.EraserWidth;
                    AdornerLayer adornLayer = AdornerLayer.GetAdornerLayer(this);
                    if (adornLayer != null)
                        adornLayer.Add(eAdorner);

                    _eraserAdorners.Add(pointId, eAdorner);
                }


                // The cursor adorner is placed in view coordinates, while erasing uses canvas
                // coordinates that include the scroll offset.
                eAdorner.CurrentPoint = new System.Windows.Point(x, y);

                //this eraser cursor can be moved outside the erasing page, in this case
                //we will follow the erasing starting point 
                System.Windows.Point pt = new System.Windows.Point(
                    x + GetHScrollPos(),
                    y + GetVScrollPos()
                    );

                // now start the stroke erasing
                List<InkBase> newModifiedInkBases = freehand_markup.StartErasing(pt, currentTool.EraserWidth);
                // The strokes changed by this hit are redrawn at once and remembered as modified.
                if (newModifiedInkBases != null)
                {
                    freehand_markup.UpdateInkDislayElememts(newModifiedInkBases);
                    freehand_markup.AddToModifiedStrokes(newModifiedInkBases);
                }

            }
        }

        /// <summary>
        /// Continues erasing only while this pointer's flag is set and the contact stays on
        /// _cur_erasing_page. Leaving the page stops erasing without ending it.
        /// </summary>
        public void DoEraserMove(int pointId, double x, double y)
        {
            bool b_erasing = false;
            //the move event is generated when the mouse/pen is hovered above the surface,
            //only do erasing when the eraser is hitting something on the canvas
            if (!_is_erasing.TryGetValue(pointId, out b_erasing) || !b_erasing)
                return;


            int page = GetPageNumberFromScreenPt(x, y);

            if (_cur_erasing_page != page)
                return;

            if (_freehand_markup != null && _freehand_markup.ContainsKey(_cur_erasing_page))
            {
                FreeHandAnnot freehand_markup = (FreeHandAnnot)_freehand_markup[_cur_erasing_page];

                if (freehand_markup.HasStrokes() && _eraserAdorners.ContainsKey(pointId))
                {
                    // update the visual representation of the cursor, draw the erasing as well.
                    EraserAdorner eAdorner = _eraserAdorners[pointId];
                    AdornerLayer adornLayer = AdornerLayer.GetAdornerLayer(this);
                    if (eAdorner != null && adornLayer != null)
                    {
                        eAdorner.CurrentPoint = new System.Windows.Point(x, y);
                        // Calling Update on the adorner layer makes it re-render the cursor at its
                        // new point.
                        adornLayer.Update(this);
                    }

                    //this eraser cursor can be moved outside the erasing page, in this case
                    //we will jsut stop the eraser
                    System.Windows.Point pt = new System.Windows.Point(
                        x + GetHScrollPos(),
                        y + GetVScrollPos()
                        );

                    // now continue the stroke erasing
                    List<InkBase> newModifiedInkBases = freehand_markup.ContinueErasing(pt);                    

                    if (newModifiedInkBases != null)
                    {
                        freehand_markup.UpdateInkDislayElememts(newModifiedInkBases);
                        freehand_markup.AddToModifiedStrokes(newModifiedInkBases);
                    }

                }
            }
        }

        /// <summary>
        /// Ends erasing for pointerId. The cursor adorner is removed before the page is checked, so
        /// it disappears even if the page no longer has strokes.
        /// </summary>
        public void DoEraserUp(int pointId, double x, double y)
        {
            bool b_erasing = false;
            if (!_is_erasing.TryGetValue(pointId, out b_erasing) || !b_erasing)
                return;  //if not in erasing mode, then return.
            else
                _is_erasing[pointId] = false;


            // getting rid of any eraser visual adorners
            if (_eraserAdorners.ContainsKey(pointId))
            {
                Adorner eAdorner = _eraserAdorners[pointId];
                AdornerLayer adornLayer = AdornerLayer.GetAdornerLayer(this);
                if (adornLayer != null && eAdorner != null)
                    adornLayer.Remove(eAdorner);
                _eraserAdorners.Remove(pointId);
            }

            if (_freehand_markup != null && _freehand_markup.ContainsKey(_cur_erasing_page))
            {
                FreeHandAnnot freehand_markup = (FreeHandAnnot)_freehand_markup[_cur_erasing_page];

                if (freehand_markup.HasStrokes())
                {
                    System.Windows.Point pt = new System.Windows.Point(
                        x + GetHScrollPos(),
                        y + GetVScrollPos()
                        );

                    //end the stroke erasing
                    List<InkBase> newModifiedInkBases = freehand_markup.EndErasing(pt);
                    // The strokes touched by the final point are only recorded as modified here,
                    // not redrawn.
                    if (newModifiedInkBases != null)
                    {
                        freehand_markup.AddToModifiedStrokes(newModifiedInkBases);
                    }

                    // break the erased strokes into smaller segments
                    freehand_markup.SplitInkAnnotations();


                    // then convert each split ink stroke to annostroke.
                    freehand_markup.ConvertInkStrokesToAnnostrokes(this);
                }
            }
        }

        /// <summary>
        /// The argument is a ratio against the previous zoom, not an absolute zoom. A value of 1.0
        /// repositions ink without scaling it.
        /// </summary>
        public void RedrawAnnotations(double zoom) //after zoom has been changed
        {
            // no annotations
            if (_freehand_markup == null)
                return;

            foreach (DictionaryEntry entry in _freehand_markup)
            {
                int page_num = (int)entry.Key;
                FreeHandAnnot freehand_markup = (FreeHandAnnot)entry.Value;
                freehand_markup.DrawAnnots(this, page_num, zoom);
            }
        }

        /// <summary>
        /// Erases the drawings of pages that have strokes, then empties the table. The table stays
        /// allocated but empty, unlike after SaveDocumentAs, which sets it to null.
        /// </summary>
        public void ResetDocumentInk()
        {            
            if (_freehand_markup != null && _freehand_markup.Count > 0)
            {
                foreach (DictionaryEntry entry in _freehand_markup)
                {
                    FreeHandAnnot freehand_markup = (FreeHandAnnot)entry.Value;
                    if (freehand_markup != null && freehand_markup.HasStrokes())
                    {
                        freehand_markup.CleanAllDrawing();
                    }
                }
                _freehand_markup.Clear();
            }
        }
        /// <summary>
        /// Are we dirty due to annotations,
        /// </summary>
        public bool IsDocumentDirtyDueToAnnotation()
        {
            //make sure we have something to check
            if (m_pdfdoc == null || m_pdfdoc.GetPageCount() == 0 || _freehand_markup == null)
                return false;

            foreach (DictionaryEntry entry in _freehand_markup)
            {
                FreeHandAnnot freehand_markup = (FreeHandAnnot)entry.Value;
                if (freehand_markup != null && freehand_markup.HasStrokes())
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Double-clicking inside a file-attachment annotation exports the attachment to the temp
        /// directory and opens it, provided its extension is on the list.
        /// </summary>
        protected override void OnContentMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            base.OnContentMouseDoubleClick(sender, e);
            System.Windows.Point pt = e.MouseDevice.GetPosition(this);
            double screen_x = pt.X;
            double screen_y = pt.Y;
            int pageNumber = GetPageNumberFromScreenPt(screen_x, screen_y);
            if (pageNumber < 1)
                return;
            // The click point is converted to page coordinates, because annotation rectangles are
            // in page space.
            ConvScreenPtToPagePt(ref screen_x, ref screen_y, pageNumber);

            Page page = GetDoc().GetPage(pageNumber);
            if (page == null)
                return;


            int number_of_annots = page.GetNumAnnots();
            for (int i = 0; i < number_of_annots; ++i)
            {
                Annot annot = page.GetAnnot(i);

                if (annot != null && annot.IsValid() == true && annot.GetType() == Annot.Type.e_FileAttachment)
                {
                    pdftron.PDF.Rect annot_rect = annot.GetRect();

                    if (annot_rect.Contains(screen_x, screen_y))
                    {
                        //Use the pdftron.pdf.annots.FileAttachment class to do the file handling
                        FileAttachment attach_annot = new FileAttachment(annot);
                        try
                        {
                            FileSpec fs = attach_annot.GetFileSpec();
                            if (fs == null)
                                return;
                            string fileName = fs.GetFilePath();
                            string fileNameWithoutPath = System.IO.Path.GetFileName(fileName);

                            if (!string.IsNullOrEmpty(fileNameWithoutPath))
                            {
                                string extension = System.IO.Path.GetExtension(fileName);

                                string[] openableExtensions = { ".pdf", ".txt", ".rtf", ".docx", ".xlsx", ".pptx", ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff", ".mp3", ".wav", ".mp4", ".wmv" };
                                // The extension is lowercased before the lookup, so ".PDF"
                                // matches. A name without an extension gives an empty string,
                                // which matches nothing.
                                if (Array.IndexOf(openableExtensions, extension.ToLower()) >= 0)
                                {
                                    string tempDirectory = System.IO.Path.GetTempPath();
                                    // Only the file name part of the stored path is used, so the
                                    // export always lands directly in the temp directory.
                                    string filePath = System.IO.Path.Combine(tempDirectory, fileNameWithoutPath);

                                    bool isWritten = attach_annot.Export(filePath);

                                    if (isWritten)
                                    {
                                        // The exported file is opened by passing its path to
                                        // Process.Start.
                                        System.Diagnostics.Process.Start(filePath);
                                    }
                                }
                            }
                        }
                        catch (pdftron.Common.PDFNetException)
                        {
                            // Any exception stops scanning the remaining annotations on the page.
                            break;
                        }
                        catch (System.Exception)
                        {
                            break;
                        }

                    }

                }
            }

        }

        protected override void OnContentMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool isHandled = false;
            // A null StylusDevice means real mouse input. The mouse down restores the
            // user-selected type, undoing any eraser-end switch made by an earlier stylus down.
            if (e.StylusDevice == null)
            {
                isHandled = true;
                _annotationType = _selectedAnnotationType;
                if (_annotationType == AnnotType.Pen || _annotationType == AnnotType.Eraser)
                {
                    System.Windows.Point pt = e.MouseDevice.GetPosition(this);
                    DoAnnotationDown(0, pt.X, pt.Y);
                    e.Handled = true;
                }
            }
            else
            {
                SMARTInkBase.SBSDK.InputType inputType = HIDHelper.GetInputTypeFromMouseEventArgs(e);
                // Mouse events promoted from stylus input reach the base viewer only for touch in
                // Pointer mode, which allows panning. Pen contacts are drawn only through the
                // OnStylus overrides.
                isHandled = inputType == SMARTInkBase.SBSDK.InputType.Touch && _annotationType == AnnotType.Pointer;
            }

            // When the annotation branch ran, the event is also marked handled.
            if (isHandled)
                base.OnContentMouseLeftButtonDown(sender, e);

        }


        protected override void OnContentMouseMove(object sender, MouseEventArgs e)
        {
            bool isHandled = false;
            // The same split as on button down: real mouse moves go to the annotation code with
            // pointer id 0, and promoted moves reach the base viewer only for touch panning.
            if (e.StylusDevice == null)
            {
                isHandled = true;
                if (_annotationType == AnnotType.Pen || _annotationType == AnnotType.Eraser)
                {
                    System.Windows.Point pt = e.MouseDevice.GetPosition(this);
                    DoAnnotationMove(0, pt.X, pt.Y);
                    e.Handled = true;
                }
            }
            else
            {
                SMARTInkBase.SBSDK.InputType inputType = HIDHelper.GetInputTypeFromMouseEventArgs(e);
                isHandled = inputType == SMARTInkBase.SBSDK.InputType.Touch && _annotationType == AnnotType.Pointer;
            }

            if (isHandled)
                base.OnContentMouseMove(sender, e);
        }

        protected override void OnContentMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool isHandled = false;
            // Real mouse releases finish the stroke or erase for pointer id 0. Promoted releases
            // go to the base viewer only for touch in Pointer mode.
            if (e.StylusDevice == null)
            {
                isHandled = true;
                if (_annotationType == AnnotType.Pen || _annotationType == AnnotType.Eraser)
                {
                    System.Windows.Point pt = e.MouseDevice.GetPosition(this);
                    DoAnnotationUp(0, pt.X, pt.Y);
                    e.Handled = true;
                }
            }
            else
            {
                SMARTInkBase.SBSDK.InputType inputType = HIDHelper.GetInputTypeFromMouseEventArgs(e);

                isHandled = inputType == SMARTInkBase.SBSDK.InputType.Touch && _annotationType == AnnotType.Pointer;
            }


            if (isHandled)
                base.OnContentMouseLeftButtonUp(sender, e);
        }

        /// <summary>
        /// An eraser-end contact forces Eraser for this stroke. Any other contact restores the
        /// selected type, and the following stylus moves and up use whichever was chosen here.
        /// </summary>
        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            SMARTInkBase.SBSDK.InputType inputType = HIDHelper.GetInputTypeFromStylusDown(e);
            _annotationType = inputType == SMARTInkBase.SBSDK.InputType.Eraser ? AnnotType.Eraser : _selectedAnnotationType;
            if (_annotationType == AnnotType.Pen || _annotationType == AnnotType.Eraser)
            {
                StylusPointCollection stylusPoints = e.GetStylusPoints(this);
                int pointCount = stylusPoints == null ? 0 : stylusPoints.Count;
                // The first point is the down, and any further points delivered with the event are
                // replayed as moves, so no input is lost.
                if (pointCount > 0)
                {
                    StylusPoint curPoint = stylusPoints[0];
                    System.Windows.Point curP = curPoint.ToPoint();
                    DoAnnotationDown(e.StylusDevice.Id, curP.X, curP.Y);
                    for (int i = 1; i < pointCount; i++)
                    {
                        curP = stylusPoints[i].ToPoint();
                        DoAnnotationMove(e.StylusDevice.Id, curP.X, curP.Y);
                    }
                    e.Handled = true;
                }
            }
            base.OnStylusDown(e);
        }

        protected override void OnStylusMove(StylusEventArgs e)
        {
            if (_annotationType == AnnotType.Pen || _annotationType == AnnotType.Eraser)
            {
                StylusPointCollection stylusPoints = e.GetStylusPoints(this);
                int pointCount = stylusPoints == null ? 0 : stylusPoints.Count;
                if (pointCount > 0)
                {
                    // Every point in the packet is replayed as a move, so fast strokes keep their
                    // intermediate samples.
                    foreach (StylusPoint curPoint in stylusPoints)
                    {
                        System.Windows.Point curP = curPoint.ToPoint();
                        DoAnnotationMove(e.StylusDevice.Id, curP.X, curP.Y);
                    }
                    e.Handled = true;
                }
            }
            base.OnStylusMove(e);
        }

        protected override void OnStylusUp(StylusEventArgs e)
        {
            if (_annotationType == AnnotType.Pen || _annotationType == AnnotType.Eraser)
            {
                StylusPointCollection stylusPoints = e.GetStylusPoints(this);
                int pointCount = stylusPoints == null ? 0 : stylusPoints.Count;
                if (pointCount > 0)
                {
                    // All points but the last are moves, and the last one is the up. With points
                    // p0..p3, moves go to p0, p1 and p2 and the up goes to p3.
                    for (int i = 0; i < pointCount - 1; i++)
                    {
                        StylusPoint curPoint = stylusPoints[i];
                        System.Windows.Point curP = curPoint.ToPoint();
                        DoAnnotationMove(e.StylusDevice.Id, curP.X, curP.Y);
                    }
                    System.Windows.Point lastP = stylusPoints[pointCount - 1].ToPoint();
                    DoAnnotationUp(e.StylusDevice.Id, lastP.X, lastP.Y);
                    e.Handled = true;
                }
            }
            base.OnStylusUp(e);
        }



        #endregion
        /// <summary>
        /// Set by the constructor and by SBSDKConnector_SBToolChange. It is read for pen color and
        /// width on each pen-down and for the eraser width on each new eraser adorner and each
        /// erase start.
        /// </summary>
        private ViewerInkTool currentTool;
    }
}
#endregion

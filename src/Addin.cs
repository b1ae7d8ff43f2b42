/*
 * Connects the external load and external model setup screens to the host's workspaces. Four table
 * models (files outline, file properties, data specification and preview) are stored as custom
 * data on each workspace. StartEditing creates any that are missing, binds them to the Data,
 * Property, TabularDataView and PreviewView views, refreshes them and starts their event
 * listening; EndEditing stops the listening and unhooks the views again. Receive and the framework
 * event handlers decide when each runs: on layout and tab changes, workspace reset, base design
 * point changes, and workspace close, which also removes the models. Context menu events on the
 * tabular view add Set Data Type and Set Unit submenus, and renaming a system retitles the
 * matching tabs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmedex.Core.Addins;
using Melmedex.Core.Commands;
using Melmedex.Core.DataModel;
using Melmedex.Core.DataModel.ProjectSystem;
using Melmedex.Core.DataSpecs;
using Melmedex.Core.Events;
using Melmedex.Core.Locale;
using Melmedex.Core.Persistence;
using Melmedex.Core.Preference.Queries;
using Melmedex.Core.Units;
using Melmedex.ExternalLoad.Core.DataModel;
using Melmedex.ExternalLoad.Core.Persistence;
using Melmedex.ExternalLoad.Core.Queries;
using Melmedex.ExternalLoad.Common;
using Melmedex.ExternalLoad.GUI.Common;
using Melmedex.UI;
using Melmedex.UI.Coordinates;
using Melmedex.UI.Interfaces;
using Melmedex.UI.Toolkit;
using Melmedex.UI.Views;
using Melmedex.UI.Workspaces;
using Melmedex.ExternalModel.GUI;

using Melmedex.UI.Widgets;
using Melmedex.Core.Services;
using Melmedex.UI.Application;
using Melmedex.ExternalLoad.GUI.DynamicGuiOperations;
using Melmedex.ProjectSchematic.Queries;
using Melmedex.ExternalLoad.Core;
using Melmedex.ProjectSchematic.Data;
using Melmedex.Addins.Infrastructure.Events;
using Melmedex.Addins.Infrastructure.StaticHelpers;
using Melmedex.ProjectSchematic.Commands;
using Melmedex.ExternalLoad.GUI.Helpers;
using System.IO;
using System.Reflection;
using Melmedex.Utilities;

namespace Melmedex.ExternalLoad.GUI
{
    /// <summary>
    /// Apart from externalmodelgui, the class keeps its state in static fields or in custom data
    /// attached to each workspace, so most members are static and are given the workspace or view
    /// to act on. Handlers are registered in Load and IDefineGui.Load, and Unload removes all of
    /// them.
    /// </summary>
    public class Addin : AddinBase, IDefineGui, IEventObserver
    {
        /// <summary>
        /// Maps a setup container type string to the name of the workpage that hosts it.
        /// GetWorkpageName looks types up here, so a new container type needs an entry or it
        /// resolves to no workpage. The constants it uses are compile-time values, so their textual
        /// order does not matter.
        /// </summary>
        private static Dictionary<string, string> containerToWorkpages = new Dictionary<string, string> { { SubLayout, ExternalLoadWorkpage }, { ModelSubLayout, ExternalModelWorkpage } };   
        /// <summary>
        /// Besides naming the workpage, this value is compared with layout names in the layout, tab
        /// and reset handlers to decide when the models are bound.
        /// </summary>
        internal const string ExternalLoadWorkpage = "ExternalLoadWorkpage";
        /// <summary>
        /// CreateWorkpage builds this workpage from Workspace.BasicViews instead of the five
        /// external load views.
        /// </summary>
        internal const string ExternalModelWorkpage = "ExternalModelWorkpage";
        /// <summary>
        /// Container type of external load setups; it is also compared with
        /// CurrentTab.Owner.ToString() in the design point handlers, so only tabs owned by this
        /// type are rebound there.
        /// </summary>
        private const string SubLayout = "Melmedex.ExternalLoad.Core.Addin:ExternalLoadSetup";
        /// <summary>
        /// Container type of external model setups; InstanceEntityModified scans containers of this
        /// type to retitle their tabs.
        /// </summary>
        private const string ModelSubLayout = "Melmedex.ExternalLoad.Core.Addin:ExternalModelSetup";
        private const string DefaultSubLayout = "Default";
        /// <summary>
        /// Created in IDefineGui.Load and unsubscribed from the UI event manager in Unload.
        /// </summary>
        private ExternalModelGUI externalmodelgui;

        /// <summary>
        /// Backing store for Images. Once it is non-null, Images returns it without scanning any
        /// directory.
        /// </summary>
        internal static ImageLibrary ImageLibrary;
        /// <summary>
        /// Built lazily on first access. Throws InvalidDataException when neither the directory two
        /// levels up nor the one three levels up exists.
        /// </summary>
        internal static ImageLibrary Images
        {
            get
            {
                // The library is built only on the first call; later calls return the same
                // instance.
                if (ImageLibrary == null)
                {
                    ImageLibrary = new ImageLibrary();
                    string assemblyPath = Assembly.GetExecutingAssembly().Location;
                    string assemblyDir = Directory.GetParent(assemblyPath).FullName;

                    // This is a way of loading the DLLs with out the Framework installed
                    string imagesDirectory = assemblyDir + "/../../Images";
                    // The deeper ../../../Images path is tried first only when ../../Images is
                    // absent.
                    if (!Directory.Exists(imagesDirectory))
                        imagesDirectory = assemblyDir + "/../../../Images";
                    if (Directory.Exists(imagesDirectory))
                        ImageLibrary.AddImagesFromDirectory(imagesDirectory);

                    // This is a way of loading the DLLs from the Framework
                    imagesDirectory = assemblyDir + "/../../../Images";
                    // A second, independent check of ../../../Images. When ../../Images exists and
                    // the deeper one does not, nothing is thrown; when neither exists, the else
                    // branch throws.
                    if (Directory.Exists(imagesDirectory))
                        ImageLibrary.AddImagesFromDirectory(imagesDirectory);
                    else if (!Directory.Exists(assemblyDir + "/../../Images"))
                        throw new InvalidDataException("Framework image directory does not exist");
                }

                return ImageLibrary;
            }
        }

        /// <summary>
        /// Public entry point that only forwards to StartEditing; UnhookTableModels below forwards
        /// to EndEditing in the same way.
        /// </summary>
        public static void HookTableModels(View view)
        {
            StartEditing(view);
        }

        public static void UnhookTableModels(View view)
        {
            EndEditing(view);
        }

        /// <summary>
        /// Binds the four workspace models to their views for the setup container that the view's
        /// selection resolves to. It is safe to call repeatedly: a model is created only when none
        /// is attached, a view is rebound only when it holds a different model, and every call ends
        /// with a refresh and a restart of event listening.
        /// </summary>
        public static void StartEditing(View view)
        {
            if (view == null) 
                return;

            Workspace workspace = view.Workspace;
            if (workspace == null) 
                return;

            // Each get-or-create block stores the new model on the workspace before going on, so a
            // later StartEditing, EndEditing or RemoveWorkspaceSpecificData finds this same
            // instance.
            FilesOutlineModel filesOutlineModel = Addin.GetFilesOutlineModel(workspace);
            if (filesOutlineModel == null)
            {
                filesOutlineModel = new FilesOutlineModel();
                SetFilesOutlineModel(workspace, filesOutlineModel);
            }

            FilePropertiesModel filePropertyModel = Addin.GetFilePropertiesModel(workspace);
            if (filePropertyModel == null)
            {
                filePropertyModel = new FilePropertiesModel();
                SetFilePropertiesModel(workspace, filePropertyModel);
            }

            DataSpecificationModel tabularDataModel = Addin.GetDataSpecificationModel(workspace);
            if (tabularDataModel == null)
            {
                tabularDataModel = new DataSpecificationModel();
                SetDataSpecificationModel(workspace, tabularDataModel);
            }

            PreviewModel previewModel = Addin.GetPreviewModel(workspace);
            if (previewModel == null)
            {
                previewModel = new PreviewModel();
                SetPreviewModel(workspace, previewModel);
            }

            // The external load container is preferred; the external model container is used only
            // when the first lookup gives null.
            filesOutlineModel.SetupContainerReference = GuiFilters.GetExternalLoadDataContainer(view) 
                ?? GuiFilters.GetExternalModelDataContainer(view);

            // When no setup container is selected, the method stops here. The models are already
            // attached to the workspace, but no view is bound and no listening starts.
            if (filesOutlineModel.SetupContainerReference == null) 
                return;

            // Create workpage, if it doesn't exist.
            CreateWorkpage(workspace, GetWorkpageName(filesOutlineModel.SetupContainerReference.Type));
            //Create partial String eg. Schematic A
            string containerId = Addin.GetCellIdFromProjectSchematic(view, filesOutlineModel.SetupContainerReference);
            //Create Qualified part of the Title string eg: SetupContainer : gasket
            string qualifiedSystemCaption = Addin.GetSystemCaption(CurrentContext.AsQueryContext, filesOutlineModel.SetupContainerReference, filesOutlineModel.SetupContainerReference.Type);

            // The second argument is passed as true at every GetView call in this method. A view
            // that is missing or of another type turns into null through the as cast, and its
            // block is skipped.
            DataView filesOutlineView = workspace.GetView("Data", true) as DataView;
            if (filesOutlineView != null)
            {
                // The label is written only when the model is newly bound. A view still holding
                // the same model keeps its old label even though the container may have changed.
                if (filesOutlineView.TableModel != filesOutlineModel)
                {
                    filesOutlineView.TableModel = filesOutlineModel;
                    // With a container id of "A, C" and a caption of "gasket", the label reads
                    // "Schematic A, C : gasket". A null caption leaves the part after the colon
                    // empty.
                    filesOutlineView.TableModel.Label = string.Format(System.Globalization.CultureInfo.CurrentCulture, "Schematic {0} : {1}", containerId, qualifiedSystemCaption);
                }
                // Refresh runs on every call, including when the view already held this model.
                filesOutlineModel.TriggerUpdate();
            }

            TableView filePropertiesView = workspace.GetView("Property", true) as TableView;
            if (filePropertiesView != null)
            {
                if (filePropertiesView.TableModel != filePropertyModel)
                {
                    // The model is given its view before the view gets the model, so the model
                    // already knows its view by the time the view starts using it.
                    filePropertyModel.View = filePropertiesView;
                    filePropertiesView.TableModel = filePropertyModel;
                    filePropertiesView.ProcessGroups = true;
                    // Refreshed when Tabular data is refreshed.
                }
                filePropertyModel.TriggerUpdate();
                // The as cast gives null when the Property view is not a PropertyView, and null is
                // passed to UpdateTitle in that case.
                filePropertyModel.UpdateTitle(filePropertiesView as PropertyView);
            }

            // view.Workspace is the same object as the workspace local, so this lookup targets the
            // same workspace as the earlier ones.
            TableView tabularDataSpecificationView = view.Workspace.GetView("TabularDataView", true) as TableView;
            if (tabularDataSpecificationView != null)
            {
                if (tabularDataSpecificationView.TableModel != tabularDataModel)
                {
                    tabularDataModel.View = tabularDataSpecificationView;
                    tabularDataSpecificationView.TableModel = tabularDataModel;
                    // Refreshed when selecting out files property changes.
                }
                tabularDataModel.TriggerUpdate();
                tabularDataModel.UpdateTitle(tabularDataSpecificationView as TabularView);
            }

            TableView previewView = view.Workspace.GetView("PreviewView", true) as TableView;
            if (previewView != null)
            {
                if (previewView.TableModel != previewModel)
                {
                    previewModel.View = previewView;
                    previewView.TableModel = previewModel;
                }
                previewModel.TriggerUpdate();
                previewModel.UpdateTitle(previewView as PreviewView);
            }

            // Listening starts only after every view has been bound and refreshed, and only when
            // the container check above passed.
            StartEventListening(workspace);
        }

        /// <summary>
        /// Public overload that tolerates a null view or a view without a workspace, then passes
        /// the workspace to the private overload, which stops listening and unhooks the views.
        /// </summary>
        public static void EndEditing(View view)
        {
            if (view == null)
                return;

            Workspace workspace = view.Workspace;
            if (workspace == null) 
                return;

            EndEditing(workspace);
        }

        /// <summary>
        /// Runs when the add-in is loaded. It loads the translations and subscribes to the
        /// project's persistence state and to the two design point events. Any exception is written
        /// to the console and rethrown with its stack trace kept.
        /// </summary>
        public override void Load(AddinLoadContext context)
        {
            try
            {
                Console.WriteLine("Melmedex.ExternalLoad.GUI: Load Started");
                TranslationFile.LoadTranslation("Addins/ExternalLoad");
                ProjectEventSource events = CurrentContext.AsQueryContext.Project.EventSource;
                // Removed again in Unload; the handler is the instance method, so the same Addin
                // instance must be unloaded.
                events.PersistenceStateChanged += EventsPersistenceStateChanged;

                // The about-to-change handler detaches external load views before a base design
                // point switch, and the changed handler binds them again afterwards.
                FrameworkEvents.Instance.DesignPointAboutToChange += Framework_DesignPointAboutToChange;
                FrameworkEvents.Instance.DesignPointChanged += Framework_DesignPointChanged;
                Console.WriteLine("Melmedex.ExternalLoad.GUI: Load Finished");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Melmedex.ExternalLoad.GUI: Load threw an exception \n" + ex);
                throw;
            }
        }

        /// <summary>
        /// Reverses the subscriptions made in Load and in IDefineGui.Load. Any exception is logged
        /// and rethrown in the same way as in Load.
        /// </summary>
        public override void Unload(AddinUnloadContext context)
        {
            try
            {
                Console.WriteLine("Melmedex.ExternalLoad.GUI: Unload Started");
                // Need to unsubscribe event handlers
                FrameworkEvents.Instance.DesignPointAboutToChange -= Framework_DesignPointAboutToChange;
                FrameworkEvents.Instance.DesignPointChanged -= Framework_DesignPointChanged;
                
                ProjectEventSource events = CurrentContext.AsQueryContext.Project.EventSource;                
                events.PersistenceStateChanged -= EventsPersistenceStateChanged;
                // Ends the subscription made in IDefineGui.Load, which is what routes UI events to
                // Receive.
                UIManager.Instance.EventManager.Unsubscribe(this);
                UIManager.Instance.EventManager.Unsubscribe(externalmodelgui);
                // This handler was added in IDefineGui.Load, not in Load, but it is removed here
                // together with the others.
                FrameworkEvents.Instance.EntityModified -= InstanceEntityModified;
                Console.WriteLine("Melmedex.ExternalLoad.GUI: Unload Finished");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Melmedex.ExternalLoad.GUI: Unload threw an exception \n" + ex);
                throw;
            }
        }

        #region IDefineGui Members
        /// <summary>
        /// Registers the assembly's GUI definitions and the add-ins Images folder with the host,
        /// then subscribes this instance to UI events and to entity modification, and creates the
        /// external model GUI. Failures are logged and rethrown.
        /// </summary>
        void IDefineGui.Load(GuiDefineContext context)
        {
            try
            {
                Console.WriteLine("Melmedex.ExternalLoad.GUI: IDefineGui.Load Started");
                // Registration of the GUI definitions comes first, before any event subscription.
                context.RegisterAllFromExecutingAssembly();
                string imagesFolder = global::System.IO.Path.Combine(PathHelper.AddinsBaseDirectory, "Images");
                context.RegisterImageDirectory(imagesFolder);

                // After this call, UI events reach Receive.
                UIManager.Instance.EventManager.Subscribe(this);
                FrameworkEvents.Instance.EntityModified += InstanceEntityModified;
                externalmodelgui = new ExternalModelGUI();
                Console.WriteLine(externalmodelgui.ToString());
                Console.WriteLine("Melmedex.ExternalLoad.GUI: IDefineGui.Load Finished");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Melmedex.ExternalLoad.GUI: IDefineGui.Load threw an exception \n" + ex);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Handle the custom Events.
        /// </summary>
        /// <param name="eventInformation"></param>
        public void Receive(IEvent eventInformation)
        {
            // Every event is passed to every handler in turn; each handler checks the event's name
            // or type itself and returns at once when the event is not its own.
            HandleActiveLayoutChangedEvent(eventInformation);
            HandleActiveTabContextChangedEvent(eventInformation);
            HandleContextMenuEventForTableOfFile(eventInformation);  
            HandleWorkspaceAboutToCloseEvent(eventInformation);
            HandleViewCoordinateMapChanged(eventInformation);
            HandleResetWorkspace(eventInformation);

            // For a newly created workspace, a PreviewView is created on the external load
            // workpage.
            if (eventInformation.Name == "WorkspaceCreated")
            {
                Workspace workspace = eventInformation.GetData("Workspace") as Workspace;
                if (workspace != null)
                {
                    workspace.CreateCustomerView(Addin.ExternalLoadWorkpage, "PreviewView");
                }
            }
        }

        /// <summary>
        /// Update the Tab header when View Cordinate is changed.
        /// </summary>
        /// <param name="eventInformation"></param>
        internal static void HandleViewCoordinateMapChanged(IEvent eventInformation)
        {
            // Only the ViewCoordinateMapChangedEvent type is acted on; another event carrying the
            // same name is dropped by the as cast.
            if ("View Coordinate Map Changed" == eventInformation.Name)
            {
                ViewCoordinateMapChangedEvent changedEvent = eventInformation as ViewCoordinateMapChangedEvent;
                if (changedEvent != null)
                {
                    // Tab titles are recomputed for the whole workspace of the view whose
                    // coordinate map changed.
                    TabHelper tabHelper = new ExternalDataTabHelper();
                    tabHelper.UpdateTabTitle(changedEvent.View.Workspace);
                }
            }
        }

        [SkipMessagesForUpdateDictionary()]
        internal static string GetTranslatedDataType(string dataType)
        {
            // The data type string itself is used as the message to format, so the English key is
            // what gets translated.
            return global::Melmedex.Core.Locale.Message.Format(dataType);
        }

        /// <summary>
        /// Method to get the  Work-page name based on the dataconatiner type.
        /// </summary>
        /// <param name="containerType"> Type to identify the container in the system</param>
        /// <returns></returns>
        internal static string GetWorkpageName(string containerType)
        {
            // Null and empty strings are both rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(containerType))
            {
                throw new ArgumentNullException("containerType");
            }

            string workpageName = null;
            // A type with no entry in containerToWorkpages returns null rather than throwing.
            if (containerToWorkpages.TryGetValue(containerType, out workpageName))
            {
                return workpageName;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Method to create the Work-Page
        /// </summary>
        /// <param name="workspace">Current Workspace</param>
        /// <param name="workpage">Work page to be added</param>
        internal static void CreateWorkpage(Workspace workspace, string workpage)
        {
            // Nothing is done when the named workpage already exists, so repeated StartEditing
            // calls create it only once.
            if (!Workspace.WorkpageExists(workpage))
            {
                // The five views that StartEditing and EndEditing look up by these same names;
                // renaming one here means renaming it in those lookups as well.
                List<string> views = new List<string>() { "SidebarHelp", "Data", "Property", "TabularDataView", "PreviewView" };

                // The external model workpage gets the host's basic views instead of the external
                // load set.
                if (workpage == ExternalModelWorkpage)
                {
                    Workspace.CreateWorkpage(workspace, workpage, Workspace.BasicViews);
                }
                else
                {
                    Workspace.CreateWorkpage(workspace, workpage, views);
                }
            }
        }

        /// <summary>
        /// Method to remove the deleted entities of the given type from the references.
        /// </summary>
        /// <param name="e">Framework event arguments</param>
        /// <param name="type">Type of the deleted entities</param>
        /// <param name="objectReferences">References to be updated</param>
        internal static void ResetArgumentForEntityDeleted(FrameworkEventArgs e, string type, List<DataReference> objectReferences)
        {
            // Acts only on EntitiesDeleted events whose source is Project; any other event leaves
            // the list untouched.
            IEvent eventInformation = e.EventInformation;
            if (!eventInformation.Name.Equals("EntitiesDeleted") || !eventInformation.Source.Equals("Project"))
            {
                return;
            }

            StandardDataEvent dataEvent = eventInformation as StandardDataEvent;
            if (dataEvent == null)
            {
                return;
            }

            // This is a direct cast, so data under "Entities" of another type throws
            // InvalidCastException, while missing data arrives as null and returns.
            DataReferenceSet deletedEntities = (DataReferenceSet)dataEvent.GetData("Entities");
            if (deletedEntities == null)
            {
                return;
            }

            foreach (DataReference deletedEntity in deletedEntities)
            {
                // Only references of the given type that are present in the list are removed; the
                // caller's list is changed in place and nothing is returned.
                if (deletedEntity != null && deletedEntity.Type == type && objectReferences.Contains(deletedEntity))
                {
                    objectReferences.Remove(deletedEntity);
                }
            }
        }

        /// <summary>
        /// Method to get the Reference of all the associated external data.
        /// </summary>
        /// <param name="externalLoadDataRef">Referance of the Exernla data</param>
        /// <param name="fileIdentifier"> FileIdentifier</param>
        /// <returns>otherwise file indentifier does not exist.</returns>
        internal static bool  HasFileIdentifier(DataReference externalLoadDataRef, string fileIdentifier)
        {
            // Searches every file of the external load data, and each file's supporting files, for
            // an exact, case-sensitive match of the identifier, and returns true at the first
            // match.
            IQueryContext context = CurrentContext.AsQueryContext;

            // A null FilesData list means the file data was deleted, so the answer is false; an
            // empty list also ends with false after the loop.
            List<DataReference> listExternalLoadFileRef = DataModelHelper.GetProperty<List<DataReference>>(context, externalLoadDataRef, "FilesData");
            if (listExternalLoadFileRef == null)
            {
                // File Data has been deleted.
                return false;
            }

            foreach (DataReference externalLoadFileRef in listExternalLoadFileRef)
            {
                // The identifier is read from the file's data property, not from the file
                // reference in the list.
                DataReference externalLoadFileDataRef = CommonHelper.GetFileDataProperty(externalLoadFileRef);
                string dataFileIdentifier = DataModelHelper.GetProperty<string>(context, externalLoadFileDataRef, "FileIdentifier");
                if (dataFileIdentifier == fileIdentifier)
                {
                    return true;
                }
                else
                {
                    // Supporting files are searched only when the main file's identifier did not
                    // match; a null list of supporting files moves on to the next file.
                    List<DataReference> listSupportingFileRef = CommonHelper.GetSupportingFiles(externalLoadFileDataRef);
                    if (listSupportingFileRef != null)
                    {
                        foreach (DataReference supportingFileRef in listSupportingFileRef)
                        {
                            dataFileIdentifier = DataModelHelper.GetProperty<string>(context, supportingFileRef, "FileIdentifier");
                            if (dataFileIdentifier == fileIdentifier)
                            {
                                return true;
                            }
                        }
                        continue;
                    }
                    else
                    {
                        continue;
                    }
                    
                }
            }
            
            return false;
        }

        /// <summary>
        /// Method to check if the data has multipleFormatsWithAxdt for the Operation.
        /// </summary>
        /// <param name="listExternalLoadFileDataProperty">List of External data reference.</param>
        /// <returns>true, if selected referances have Format Type drop downValue as Legacy Ascii Format or 
        ///  Legacy Binary Format or  Legacy field file format while 
        /// axdt is selected in the Property grid. else, false</returns>
        internal static bool HasMultipleFormatsWithAxdt(List<DataReference> listExternalLoadFileDataProperty)
        {
            bool valuesAreDifferent = false;
            // GetFormatTypes reports through valuesAreDifferent whether the selected data use more
            // than one format.
            List<FormatType> formatTypes = PropertyHelper.GetFormatTypes(listExternalLoadFileDataProperty, ref valuesAreDifferent);

            int selection = 0;
            // When the formats do not differ, the answer is false without looking at them.
            if (!valuesAreDifferent)
            {
                return false;
            }

            // Each known format sets its own value into selection with bitwise OR; a format not
            // listed here adds nothing.
            foreach (FormatType formatType in formatTypes)
            {
                if (formatType == FormatType.CSV)
                {
                    selection |= 2;
                }
                else if (formatType == FormatType.TSV)
                {
                    selection |= 3;
                }
                else if (formatType == FormatType.Table)
                {
                    selection |= 4;
                }
                else if (formatType == FormatType.ANSYSAFD)
                {
                    selection |= 5;
                }
                else if (formatType == FormatType.TableMetric)
                {
                    selection |= 8;
                }
                else if (formatType == FormatType.MAPDLCDB)
                {
                    selection |= 9;
                }
                else if (formatType== FormatType.FLUENTUNSTRUCTURED)
                {
                    selection |= 10;
                }
                else if (formatType == FormatType.FLUENTSTRUCTURED)
                {
                    selection |= 11;
                }
                else if (formatType == FormatType.FLUENTDataFile)
                {
                    selection |= 12;
                }
            }
            // For CSV together with ANSYSAFD, selection is 2 | 5 = 7; in the overload, 7 & 5 is 5
            // and 7 & 2 is 2, so the answer is true. Table with TableMetric gives 4 | 8 = 12; 12 &
            // 5 is 4, so the answer is false.
            return HasMultipleFormatsWithAxdt(selection);
        }

        /// <summary>
        /// Method to check if multiple Sections names exist.
        /// </summary>
        /// <param name="listExternalLoadFileDataProperty">List of External data reference.</param>
        /// <returns> true, if more than one data reference is selected and Section names dropdown
        /// value are different from eachother, otherwise false. When the single selection is done
        /// it returns false.
        /// </returns>
        internal static bool HasMultipleSectionNames(List<DataReference> listExternalLoadFileDataProperty)
        {
            // When only one external data is selected, there would be no other data to be compared.
            // So returns false;
            if (listExternalLoadFileDataProperty.Count == 1)
            {
                return false;
            }

            bool valuesAreDifferent = false;
            // An empty list is not caught by the count check above; it goes to GetPropertyValue,
            // and whatever valuesAreDifferent it reports is returned.
            PropertyHelper.GetPropertyValue<string>(
                            listExternalLoadFileDataProperty,
                            "SectionName",
                            ref valuesAreDifferent);
            // Whether the section names differ is the answer; the returned value itself is not used.
            return valuesAreDifferent;

        }

        /// <summary>
        /// Retitles setup tabs when a system entity's DisplayText changes. Entities of other types,
        /// events without a property list, and non-interactive sessions are ignored.
        /// </summary>
        private static void InstanceEntityModified(object sender, FrameworkEventArgs e)
        {
            // Entities that are not DataReference instances give null here and end the handler.
            DataReference dataRef = e.EventInformation.GetData("Entity") as DataReference;
            if (dataRef == null)
            {
                return;
            }

            if (dataRef.Type != "System")
            {
                return;
            }

            // This is a direct cast, so a property collection of another type throws
            // InvalidCastException; missing data gives null and is handled in the check below.
            ReadOnlyCollection<string> properties =
                (ReadOnlyCollection<string>)e.EventInformation.GetData("Properties");

            // Both container types are searched independently, so a system that owns a container
            // of each type retitles both kinds of tab.
            if (properties != null
                && properties.Contains("DisplayText")
                && UIManager.IsRunningInteractively)
            {
                // Containers are matched to the renamed system by identifier name; a container
                // that no system owns is passed over. The first match retitles every open
                // workspace, and the loop stops there.
                foreach (DataContainerReference dcr in
                    CurrentContext.AsQueryContext.Project.GetContainersByType(ModelSubLayout))
                {
                    DataReference containerSystemRef = GetSystemForContainer(CurrentContext.AsQueryContext, dcr);
                    if (containerSystemRef != null && dataRef.DataIdentifier.Name == containerSystemRef.DataIdentifier.Name)
                    {
                        IEnumerable<Workspace> workspaces = UIManager.Instance.AllWorkspaces;
                        foreach (Workspace workspace in workspaces)
                        {
                            TabHelper tabHelper = new ExternalModelTabHelper();
                            tabHelper.UpdateTabTitle(workspace, dcr);
                        }
                        break;
                    }
                }

                // The same matching for external load containers, using the external data tab
                // helper instead of the model one.
                foreach (DataContainerReference dcr in
                   CurrentContext.AsQueryContext.Project.GetContainersByType(SubLayout))
                {
                    DataReference containerSystemRef = GetSystemForContainer(CurrentContext.AsQueryContext, dcr);
                    if (containerSystemRef != null && dataRef.DataIdentifier.Name == containerSystemRef.DataIdentifier.Name)
                    {
                        IEnumerable<Workspace> workspaces = UIManager.Instance.AllWorkspaces;
                        foreach (Workspace workspace in workspaces)
                        {
                            TabHelper tabHelper = new ExternalDataTabHelper();
                            tabHelper.UpdateTabTitle(workspace, dcr);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Method to check if the row is selected
        /// </summary>
        /// <param name="selectedItems"> selected rows </param>
        /// <param name="columns"> number of rows</param>
        /// <returns> false, if mismatch in the rows , otherwise true</returns>
        private static bool IsRowSelected(List<DataSpecificationModel.RowHelper> selectedItems, int columns)
        {
            // The selection must be made of whole rows. With columns = 5, seven cells fail at once
            // because 7 % 5 is 2.
            if (selectedItems.Count % columns != 0)
            {
                return false;
            }

            // Groups the selected cells by row and collects the distinct column indices of each
            // row.
            Dictionary<int, HashSet<int>> rows = new Dictionary<int, HashSet<int>>();
            foreach (DataSpecificationModel.RowHelper rowHelper in selectedItems)
            {
                if (!rows.ContainsKey(rowHelper.RowIndex))
                {
                    rows.Add(rowHelper.RowIndex, new HashSet<int>());
                }
                rows[rowHelper.RowIndex].Add(rowHelper.ColumnIndex);
            }

            // With ten cells in which row 0 holds three and row 1 holds seven cell entries, ten
            // passes the modulo check, but row 0 has only 3 distinct columns, so the result is
            // false. An empty selection would give true, but the caller returns before that.
            return rows.All(keyValuePair => (keyValuePair.Value.Count == columns));
        }

        #region Custom Work Page Major Model Properties
        //static Index implies that these are called when modifying the active workspace.
        /// <summary>
        /// Method to set the FilesOutlineModel in the MajorModel
        /// </summary>
        /// <param name="workspace"> Current workspace</param>
        /// <param name="value"> FilesOutlineModel Instance</param>
        private static void SetFilesOutlineModel(Workspace workspace, FilesOutlineModel value)
        {
            // Every Set, Get and Remove helper below follows this pattern: a null workspace means
            // the current workspace, and otherwise the given one is used.
            if (workspace == null)
            {
                Workspace.AttachCustomDataToCurrentWorkspace<FilesOutlineModel>(value);
            }
            else
            {
                workspace.AttachCustomData<FilesOutlineModel>(value);
            }
        }


        /// <summary>
        /// Method to get the FilesOutlineModel from the MajorModel
        /// </summary>
        /// <param name="workspace">  Current workspace</param>
        /// <returns></returns>
        private static FilesOutlineModel GetFilesOutlineModel(Workspace workspace)
        {
            if (workspace == null)
            {
                // Custom data is read by its type with an empty key; the same call shape is used
                // for all four models.
                return Workspace.GetCurrentCustomData<FilesOutlineModel>(string.Empty);
            }
            else
            {
                return workspace.GetCustomData<FilesOutlineModel>(string.Empty);
            }
        }


        /// <summary>
        /// Method to delete the FilesOutlineModel in the MajorModel
        /// </summary>
        /// <param name="workspace">  Current workspace</param>
        private static void RemoveFilesOutlineModel(Workspace workspace)
        {
            // Removal is attempted only when a model of this type is attached, so removing twice
            // or before any StartEditing does nothing.
            FilesOutlineModel filesOutlineModel = GetFilesOutlineModel(workspace);
            if (filesOutlineModel == null)
            {
                return;
            }

            if (workspace == null)
            {
                Workspace.RemoveCustomDataFromCurrentWorkspace<FilesOutlineModel>();
            }
            else
            {
                workspace.RemoveCustomData<FilesOutlineModel>();
            }
        }


        /// <summary>
        /// Method to set the FilePropertiesModel in the MajorModel
        /// </summary>
        /// <param name="workspace">  Current workspace</param>
        /// <param name="value">FilePropertiesModel Instance</param>
        private static void SetFilePropertiesModel(Workspace workspace, FilePropertiesModel value)
        {
            if (workspace == null)
            {
                Workspace.AttachCustomDataToCurrentWorkspace<FilePropertiesModel>(value);
            }
            else
            {
                workspace.AttachCustomData<FilePropertiesModel>(value);
            }
        }


        /// <summary>
        /// Method to get the FilePropertiesModel from the MajorModel
        /// </summary>
        /// <param name="workspace">  Current workspace</param>
        /// <returns></returns>
        private static FilePropertiesModel GetFilePropertiesModel(Workspace workspace)
        {
            if (workspace == null)
            {
                return Workspace.GetCurrentCustomData<FilePropertiesModel>(string.Empty);
            }
            else
            {
                return workspace.GetCustomData<FilePropertiesModel>(string.Empty);
            }
        }


        /// <summary>
        /// Method to delete the FilePropertiesModel in the MajorModel
        /// </summary>
        /// <param name="workspace">  Current workspace</param>
        private static void RemoveFilePropertiesModel(Workspace workspace)
        {
            // Same presence check as for the files outline model.
            FilePropertiesModel filePropertiesModel = GetFilePropertiesModel(workspace);
            if (filePropertiesModel == null)
            {
                return;
            }

            if (workspace == null)
            {
                Workspace.RemoveCustomDataFromCurrentWorkspace<FilePropertiesModel>();
            }
            else
            {
                workspace.RemoveCustomData<FilePropertiesModel>();
            }
        }

        /// <summary>
        /// Method to set the DataSpecificationModel in the MajorModel
        /// </summary>
        /// <param name="workspace">  Current workspace</param>
        /// <param name="value">DataSpecificationModel Instance</param>
        private static void SetDataSpecificationModel(Workspace workspace, DataSpecificationModel value)
        {
            if (workspace == null)
            {
                Workspace.AttachCustomDataToCurrentWorkspace<DataSpecificationModel>(value);
            }
            else
            {
                workspace.AttachCustomData<DataSpecificationModel>(value);
            }
        }

        /// <summary>
        /// Method to get the DataSpecificationModel from the MajorModel
        /// </summary>
        /// <param name="workspace"> Current workspace</param>
        /// <returns></returns>
        private static DataSpecificationModel GetDataSpecificationModel(Workspace workspace)
        {
            if (workspace == null)
            {
                return Workspace.GetCurrentCustomData<DataSpecificationModel>(string.Empty);
            }
            else
            {
                return workspace.GetCustomData<DataSpecificationModel>(string.Empty);
            }
        }

        /// <summary>
        /// Method to delete the DataSpecificationModel in the MajorModel
        /// </summary>
        /// <param name="workspace"> Current workspace</param>
        private static void RemoveDataSpecificationModel(Workspace workspace)
        {
            // Same presence check as for the files outline model.
            DataSpecificationModel dataSpecificationModel = GetDataSpecificationModel(workspace);
            if (dataSpecificationModel == null)
            {
                return;
            }

            if (workspace == null)
            {
                Workspace.RemoveCustomDataFromCurrentWorkspace<DataSpecificationModel>();
            }
            else
            {
                workspace.RemoveCustomData<DataSpecificationModel>();
            }

        }

        /// <summary>
        /// Method to set the PreviewModel in the MajorModel
        /// </summary>
        /// <param name="workspace"> Current workspace</param>
        /// <param name="value">PreviewModel Instance</param>
        private static void SetPreviewModel(Workspace workspace, PreviewModel value)
        {
            if (workspace == null)
            {
                Workspace.AttachCustomDataToCurrentWorkspace<PreviewModel>(value);
            }
            else
            {
                workspace.AttachCustomData<PreviewModel>(value);
            }
        }

        /// <summary>
        /// Method to get the PreviewModel from the MajorModel
        /// </summary>
        /// <param name="workspace"> Current workspace</param>
        /// <returns></returns>
        private static PreviewModel GetPreviewModel(Workspace workspace)
        {
            if (workspace == null)
            {
                return Workspace.GetCurrentCustomData<PreviewModel>(string.Empty);
            }
            else
            {
                return workspace.GetCustomData<PreviewModel>(string.Empty);
            }
        }

        /// <summary>
        /// Method to Remove the PreviewModel from the MajorModel
        /// </summary>
        /// <param name="workspace"> Current workspace</param>
        private static void RemovePreviewModel(Workspace workspace)
        {
            // Same presence check as for the files outline model.
            PreviewModel columnPreviewModel = GetPreviewModel(workspace);
            if (columnPreviewModel == null)
            {
                return;
            }

            if (workspace == null)
            {
                Workspace.RemoveCustomDataFromCurrentWorkspace<PreviewModel>();
            }
            else
            {
                workspace.RemoveCustomData<PreviewModel>();
            }

        }

        #endregion

        /// <summary>
        /// Stops event listening on all four models first, then unhooks each model from its view.
        /// The models stay attached to the workspace; only RemoveWorkspaceSpecificData detaches
        /// them. workspace is used without a null check, so callers must pass a real workspace.
        /// </summary>
        private static void EndEditing(Workspace workspace)
        {

            // Listening stops before the views are unhooked, so model events no longer reach views
            // that are being released.
            StopEventListening(workspace);

            // Each view is unhooked only when its model exists and the view is found with the
            // expected type.
            FilesOutlineModel filesOutlineModel = GetFilesOutlineModel(workspace);
            if (filesOutlineModel != null)
            {
                DataView filesOutlineView = workspace.GetView("Data", true) as DataView;
                if (filesOutlineView != null)
                {
                    filesOutlineView.UnhookViewModel(filesOutlineModel);
                }
            }

            FilePropertiesModel filePropertiesModel = GetFilePropertiesModel(workspace);
            if (filePropertiesModel != null)
            {
                TableView filePropertiesView = workspace.GetView("Property", true) as TableView;
                if (filePropertiesView != null)
                {
                    filePropertiesView.UnhookViewModel(filePropertiesModel);
                }
            }

            DataSpecificationModel tabularDataSpecificationModel = GetDataSpecificationModel(workspace);
            if (tabularDataSpecificationModel != null)
            {
                TableView tabularDataSpecificationView = workspace.GetView("TabularDataView", true) as TableView;
                if (tabularDataSpecificationView != null)
                {
                    tabularDataSpecificationView.UnhookViewModel(tabularDataSpecificationModel);
                }
            }
            PreviewModel previewModel = GetPreviewModel(workspace);
            if (previewModel != null)
            {
                TableView previewView = workspace.GetView("PreviewView", true) as TableView;
                if (previewView != null)
                {
                    previewView.UnhookViewModel(previewModel);
                }
            }
        }

        /// <summary>
        /// Gives the schematic cell labels that show the container, or an empty string when the
        /// workspace has no ProjectSchematic view.
        /// </summary>
        private static string GetCellIdFromProjectSchematic(View view, DataContainerReference dcr)
        {
            View projectSchematicView = view.Workspace.GetView("ProjectSchematic", true);
            if (projectSchematicView == null)
            {
                return string.Empty;
            }

            return GetIdForContainer(projectSchematicView, dcr);
        }

        /// <summary>
        /// Builds a comma-separated list of the alphabetic labels of every coordinate where the
        /// container appears on the view. An empty string is returned when the view's coordinate
        /// map has no entry for the container.
        /// </summary>
        private static string GetIdForContainer(View view, DataContainerReference dcRef)
        {
            string id = string.Empty;
            List<Coordinate> coordinates;
            if (view.CoordinateMap.TryGetValue(dcRef, out coordinates))
            {
                // The first coordinate's label is taken as is, even when it is empty; later labels
                // are added only when they are non-empty.
                System.Collections.Generic.List<Coordinate>.Enumerator enumerator = coordinates.GetEnumerator();
                enumerator.MoveNext();
                id = IDManager.GetAlphabeticLabelFromCoordinate(enumerator.Current);

                while (enumerator.MoveNext())
                {
                    string label = IDManager.GetAlphabeticLabelFromCoordinate(enumerator.Current);
                    // A label is skipped when its text already occurs anywhere inside the id
                    // string. Labels "A", "B" and "A" give "A, B".
                    if (!string.IsNullOrEmpty(label) && !id.Contains(label))
                    {
                        if (!string.IsNullOrEmpty(id))
                        {
                            id += ", ";
                        }
                        id += label;
                    }
                }
            }
            return id;
        }
        
        /// <summary>
        /// Merthod to create String to update the View Tab Captions.
        /// </summary>
        /// <param name="context"> Query Context</param>
        /// <param name="dcrSetup">Container Reference</param>
        /// <param name="containerType">Container type </param>
        /// <returns></returns>
        private static string GetSystemCaption(IQueryContext context, DataContainerReference dcrSetup, string containerType)
        {
            // Finds the caption of the system that owns the container. It resolves the container's
            // unique system directory, finds the system entity with that directory, and takes that
            // system's DisplayText when the system has a component with a container of the
            // requested type that is not shared. Otherwise it returns null.
            string systemCaption = null;
            // A null or empty directory name skips the search and returns null.
            string uniqueSystemDir = GetSystemIdForContainer(context, dcrSetup);

            if (!string.IsNullOrEmpty(uniqueSystemDir))
            {
                // Get the system for the unique system directory.
                DataReference dataReference = GetSystemFromUniqueDirectory(context, uniqueSystemDir);
                // No system with that directory name gives a null caption.
                if (dataReference == null)
                {
                    return systemCaption;
                }

                // Get all the containers referenced by this system.
                List<DataReference> listComponentRef = DataModelHelper.GetProperty<List<DataReference>>(context, dataReference, "Components");
                // A system without a Components list gives null.
                if (listComponentRef == null)
                {
                    return null;
                }

                // The first component that matches ends the search. If the only matching
                // containers are shared, the loop ends and null is returned.
                foreach (DataReference componentRef in listComponentRef)
                {
                    DataContainerReference dcr =
                        DataModelHelper.GetProperty<DataContainerReference>(context, componentRef, "DataContainer");
                    // The container type is read from the project for each component's
                    // DataContainer; the comparison is an exact string match.
                    if (context.Project.GetContainerType(dcr) == containerType)
                    {
                        ComponentShare dataSharing =
                            DataModelHelper.GetProperty<ComponentShare>(context, componentRef, "DataSharing");

                        // If the container has the correct container type and is not not shared then we are done.
                        if (dataSharing != ComponentShare.Shared)
                        {
                            // Get Display Text.
                            systemCaption = DataModelHelper.GetProperty<string>(context, dataReference, "DisplayText");
                            break;
                        }
                        else
                        {
                            // The container is shared, but may not be the master container.
                            continue;
                        }
                    }
                    else
                    {
                        // The container is of the wrong type, try again.
                        continue;
                    }
                }
            }
            // systemCaption is still null here unless a non-shared component of the requested type
            // was found.
            return systemCaption;
        }

        private static DataReference GetSystemFromUniqueDirectory(IQueryContext context, string uniqueSystemDir)
        {
            // Get all the containers referenced by this system.
            DataContainerReference dcrStaticContainerSchematic =
                context.Project.GetStaticContainer (CreateSchematicCommand.StaticID);
            // Only entities of the SystemEntity type string, taken from the schematic's static
            // container, are searched.
            string dataTypeSystem = TypeSpecAttribute.GetTypeString(typeof(SystemEntity));
            List<DataReference> listDataRef =
                ProjectSchematicHelper.GetDataReferencesByType(
                                            context,
                                            dcrStaticContainerSchematic,
                                            dataTypeSystem);
            // Returns the first system whose UniqueSystemDirectoryName equals the requested name
            // exactly, or null when none does.
            foreach (DataReference dataRef in listDataRef)
            {
                string currentUnique = DataModelHelper.GetProperty<string>(context, dataRef, "UniqueSystemDirectoryName");
                if (currentUnique == uniqueSystemDir)
                {
                    return dataRef;
                }
            }
            return null;
        }

        /// <summary>
        /// Gives the unique system directory name for a container, either from its owning system
        /// or, when no system is found, from a direct query on the container.
        /// </summary>
        private static string GetSystemIdForContainer(IQueryContext context, DataContainerReference container)
        {
            try
            {
                DataReference systemRef = GetSystemForContainer(context, container);

                // A container with no resolvable system still gets a directory name through
                // GetUniqueSystemDirectoryNameForContainerQuery.
                if (systemRef == null)
                {
                    return GetUniqueSystemDirectoryNameForContainerQuery.InvokeAndWait(
                        context, container);
                }

                // With a system found, its UniqueSystemDirectoryName property is returned as is.
                string uniqueSystemDir =
                    DataModelHelper.GetProperty<string>(
                                context,
                                systemRef,
                                "UniqueSystemDirectoryName");
                return uniqueSystemDir;
            }
            catch (Exception)
            {
                throw;
            }


        }


        /// <summary>
        /// Resolves the system in two steps: the container's master component first, then the
        /// system owning that component. Exceptions from either query are rethrown unchanged.
        /// </summary>
        private static DataReference GetSystemForContainer(IQueryContext context, DataContainerReference container)
        {
            try
            {
                DataReference dataMasterComponentRef = GetMasterComponentForContainerQuery.InvokeAndWait(
                     context, container);
                return GetSystemForComponentQuery.InvokeAndWait(context, dataMasterComponentRef);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Check if selected items have same data type.
        /// </summary>
        /// <param name="selectedItems"></param>
        /// <returns></returns>
        private static bool IsAllSameDataType(List<DataSpecificationModel.RowHelper> selectedItems)
        {
            // Stops as soon as a second distinct DataType appears. An empty selection gives true,
            // and a null DataType counts as one value like any other.
            HashSet<string> datatypes = new HashSet<string>();

            foreach (DataSpecificationModel.RowHelper rowhelper in selectedItems)
            {
                string datatype = DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, rowhelper.ColumnData, "DataType");
                datatypes.Add(datatype);
                if (datatypes.Count > 1)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Bit test on the flags built by the list overload: 5 must be fully set, and then 2, 3 or
        /// 4 must also be fully set. For selection 7, 7 &amp; 5 is 5 and 7 &amp; 2 is 2, so the
        /// result is true; for 5 alone, 5 &amp; 2 is 0, 5 &amp; 3 is 1 and 5 &amp; 4 is 4, so the
        /// result is also true.
        /// </summary>
        private static bool HasMultipleFormatsWithAxdt(int selection)
        {
            if ((selection & 5) == 5)
            {
                if ((selection & 2) == 2)
                {
                    return true;
                }
                if ((selection & 3) == 3)
                {
                    return true;
                }
              
                if ((selection & 4) == 4)
                { 
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Remove the "Custom" data from the Object model.
        /// </summary>
        /// <param name="eventInformation"></param>
        private static void HandleWorkspaceAboutToCloseEvent(IEvent eventInformation)
        {
            // Runs on WorkspaceAboutToClose; an event without a Workspace in its data does
            // nothing.
            if ("WorkspaceAboutToClose" == eventInformation.Name)
            {
                // Try to release our custom data prior to the workspace shutting down.    
                Workspace workspace = eventInformation.GetData("Workspace") as Workspace;
                if (workspace == null)
                {
                    return;
                }
                // Views are unhooked and listening stops before the models are removed, because
                // EndEditing looks up the models it has to release.
                EndEditing(workspace);

                RemoveWorkspaceSpecificData(workspace);
            }
        }

        /// <summary>
        /// Method to Remove Workspace specific data
        /// </summary>
        /// <param name="workspace"></param>
        private static void RemoveWorkspaceSpecificData(Workspace workspace)
        {
            // Each remove call checks for its own model, so a workspace that never had the models
            // set up is passed over without error.
            RemoveFilesOutlineModel(workspace);
            RemoveFilePropertiesModel(workspace);
            RemoveDataSpecificationModel(workspace);
            RemovePreviewModel(workspace);

        }

        /// <summary>
        /// Rebinds the models after a Reset Workspace GUI transaction ends, but only in an
        /// interactive session whose active workspace is on the external load layout.
        /// </summary>
        private static void HandleResetWorkspace(IEvent eventInformation)
        {
            if (eventInformation.Topic == "GuiTransaction"
                && eventInformation.Name == "End"
                && eventInformation.Source == "Reset Workspace"
                && UIManager.IsRunningInteractively)
            {
                Workspace workspace = UIManager.Instance.GetActiveWorkspace();
                if (workspace == null)
                {
                    return;
                }

                // An exact comparison with the workpage name, so the external model workpage is
                // not rebound here.
                if (workspace.Layout != ExternalLoadWorkpage)
                {
                    return;
                }

                // Unlike the other lookups, GetView is called here without the second argument.
                View projectSchematicView = workspace.GetView("ProjectSchematic");
                if (projectSchematicView == null)
                {
                    return;
                }
                StartEditing(projectSchematicView);
            }
        }

        private static void HandleActiveLayoutChangedEvent(IEvent eventInformation)
        {
            // Only events named LayoutChanged that are of type ActiveLayoutChangedEvent and carry
            // an active workspace are handled.
            if ("LayoutChanged" != eventInformation.Name)
            {
                return;
            }

            ActiveLayoutChangedEvent activeLayoutChangedEvent = eventInformation as ActiveLayoutChangedEvent;
            if (activeLayoutChangedEvent == null)
            {
                return;
            }

            Workspace workspace = activeLayoutChangedEvent.ActiveWorkspace;
            if (workspace == null)
            {
                return;
            }

            // Leaving the workpage detaches the models; coming to it attaches them.
            if (activeLayoutChangedEvent.NewLayout != ExternalLoadWorkpage)
            {
                // Any layout other than the external load workpage, including the external model
                // workpage, detaches the models.
                View projectSchematicView = workspace.GetView("ProjectSchematic", true);
                if (projectSchematicView != null)
                {
                    EndEditing(projectSchematicView);
                }
            }
            else
            {
                // On startup, may be on correct layout already. The views are bound afresh, so
                // the Data view takes the current tab's title.
                View projectSchematicView = workspace.GetView("ProjectSchematic", true);
                if (projectSchematicView != null)
                {
                    EndEditing(projectSchematicView);
                    StartEditing(projectSchematicView);
                }
            }
        }


        /// <summary>
        /// Rebinds the models when the current tab's source is a setup container of either type and
        /// the tab belongs to the external load workpage. No EndEditing comes first, so a Data view
        /// still bound to the same model keeps its existing label.
        /// </summary>
        private static void HandleActiveTabContextChangedEvent(IEvent eventInformation)
        {
            if ("TabContextChanged" != eventInformation.Name)
            {
                return;
            }

            ActiveTabContextChangedEvent activeTabContextChangedEvent = eventInformation as ActiveTabContextChangedEvent;
            if (activeTabContextChangedEvent == null)
            {
                return;
            }

            TabContext tabContext = activeTabContextChangedEvent.Current;
            // Both the new tab context and the event's view must be present.
            if (tabContext == null || activeTabContextChangedEvent.View == null)
            {
                return;
            }

            DataContainerReference container = tabContext.Source as DataContainerReference;

            if (container == null)
            {
                return;
            }

            // Tabs whose source is not a setup container, or is a container of another type, are
            // ignored.
            if (container.Type != SubLayout && container.Type != ModelSubLayout)
            {
                return;
            }

            if (tabContext.AssociatedLayout != ExternalLoadWorkpage)
            {
                return;
            }

            View projectSchematicView = tabContext.Workspace.GetView("ProjectSchematic", true);
            if (projectSchematicView != null)
            {
                // The ProjectSchematic view of the tab's workspace is passed, not the event's
                // view, so StartEditing finds the container through that view.
                StartEditing(projectSchematicView);
            }
        }

        /// <summary>
        /// Adds the Set Data Type submenu, and the Set Unit submenu when all selected cells share
        /// one data type, to the context menu of the tabular data view of an external load setup.
        /// Each check below returns at the first failure.
        /// </summary>
        private static void HandleContextMenuEventForTableOfFile(IEvent eventInfo)
        {
            UIContextMenuManagerEvent eventInformation = eventInfo as UIContextMenuManagerEvent;
            if (eventInformation == null || eventInformation.View == null)
            {
                return;
            }

            // The event must come from this workspace's TabularDataView; context menus of other
            // views are ignored.
            TableView view = eventInformation.View.Workspace.GetView("TabularDataView", true) as TableView;
            if (view == null)
            {
                return;
            }

            if (!view.Equals(eventInformation.View))
            {
                return;
            }

            // The setup selection check runs before the event name check, so this lookup happens
            // for every UI context menu event raised on the tabular view.
            if (!GUIFilters.IsExternalLoadSetupSelected(eventInformation.View))
            {
                return;
            }

            // Only the moment the menu is shown is handled; other context menu events are dropped
            // here.
            if (eventInfo.Name != "Context Menu Shown")
            {
                return;
            }

            // An empty selection returns here, before IsRowSelected, which would accept it.
            UISelection<DataSpecificationModel.RowHelper> uiSelection = view.GetSelection<DataSpecificationModel.RowHelper>();
            if (uiSelection == null)
            {
                return;
            }
            List<DataSpecificationModel.RowHelper> listSelectedItems = uiSelection.Items;

            if (listSelectedItems.Count == 0)
            {
                return;
            }
            
            // get corresponding index in data
            bool isRowSelected = IsRowSelected(listSelectedItems, 5);

            // Submenus appear only when the selection covers whole rows of 5 cells each.
            if (!isRowSelected)
            {
                return;
            }

            // The data type submenu is always added; the unit submenu depends on the data type
            // check that follows.
            ShowSetDataTypeToSubMenu(listSelectedItems);

            // Mixed data types cannot share one unit list, so the unit submenu is left out for
            // them.
            bool isAllSameDataType = IsAllSameDataType(listSelectedItems);
            if (isAllSameDataType)
            {
                ShowSetUnitTypeToSubMenu(listSelectedItems);
            }
        }

        /// <summary>
        /// Z Coordinate is offered only when the distinct files behind the selected cells agree on
        /// Dimensions and that value is Three.
        /// </summary>
        private static bool CanShowZCooridnate(List<DataSpecificationModel.RowHelper> selectedItems)
        {
            bool canshowzcooridinate = false;
            // A set is used, so several cells of the same file count as one file.
            HashSet<DataReference> listOfExternaLoadFileDatarefs = new HashSet<DataReference>();
            foreach (DataSpecificationModel.RowHelper rowhelper in selectedItems)
            {
                listOfExternaLoadFileDatarefs.Add(rowhelper.FileDataProperty);
            }
            // No selected cell means no files to compare, so Z is not offered.
            if (listOfExternaLoadFileDatarefs.Count == 0)
            {
                return false;
            }
            bool valuesAreDifferent = false;
            DimensionsType dimensionsType = PropertyHelper.GetPropertyValue<DimensionsType>(
                                                                   listOfExternaLoadFileDatarefs,
                                                                   "Dimensions",
                                                                   ref valuesAreDifferent);
            // Z is offered only when the files share one value and it is Three.
            if ((!valuesAreDifferent) && (dimensionsType==DimensionsType.Three))
            {
                canshowzcooridinate = true;
            }

            return canshowzcooridinate;
                          
        }


        /// <summary>
        /// Method to show the dropdown and update the UI manager with event for setting units.
        /// </summary>
        /// <param name="selectedItems"></param>
        /// <returns></returns>
        private static void ShowSetUnitTypeToSubMenu(List<DataSpecificationModel.RowHelper> selectedItems)
        {
            // The data type of the first cell stands for the whole selection; the caller has
            // already checked that all cells share it.
            string selectedDataType =
                DataModelHelper.GetProperty<string>(CurrentContext.AsQueryContext, selectedItems[0].ColumnData, "DataType");

            // One file reference is produced per selected cell, so the same file may appear more
            // than once.
            IEnumerable<DataReference> listSelectedFileRefs =
                            selectedItems.Select(rowhelper => rowhelper.FileDataProperty);

            bool valuesAreDifferent = false;
            FormatType formatType = PropertyHelper.GetPropertyValue<FormatType>(
                                                        listSelectedFileRefs,
                                                        "FormatType",
                                                        ref valuesAreDifferent);

            string quantity = ExternalDataHelper.GetQuantityType(selectedDataType);

            // For formats other than ANSYSAFD, coordinate and id columns get no unit menu, except
            // Y Coordinate when the files are cylindrical.
            if (formatType != FormatType.ANSYSAFD)
            {
                // Y Coordinate passes on to the unit list only when every selected file reports
                // Cylindrical; otherwise no menu is added.
                if (selectedDataType == "Y Coordinate")
                {
                    // Show the context menu when cylindrical coordinate type is selected.
                    if (!IsCoordinateSystemTypeCylindrical(selectedItems))
                    {
                        return;
                    }
                }

                // Not Used, X Coordinate, Z Coordinate, Node ID and Element ID end here with no
                // unit menu.
                if ((selectedDataType == "Not Used") || (selectedDataType == "X Coordinate")
                    || (selectedDataType == "Z Coordinate") || (selectedDataType == "Node ID") || (selectedDataType == "Element ID"))
                {
                    return;
                }
            }

            // Special for XYZ Coordinates as they can be any quantity.
            if ((formatType == FormatType.ANSYSAFD)
                && ((selectedDataType == "X Coordinate")
                || (selectedDataType == "Y Coordinate")
                || (selectedDataType == "Z Coordinate")))
            {
                // MelmedexAFD can store these values as anything we know they are lengths in this instance.
                quantity = "Length";
            }
            else if (string.IsNullOrEmpty(quantity))
            {
                return;
            }

            // The menu lists every unit of the quantity: the quantity named by GetQuantityType, or
            // Length for ANSYSAFD coordinates.
            ReadOnlyCollection<string> listUnits = UnitsManager.GetQuantityUnits(quantity);
            string parentText = Message.Format("Set Unit To");

            DynamicGuiOperation parent = new DynamicGuiOperation();

            // The parent entry is added before its children; it passes 1.2f where the data type
            // parent passes 1.1f.
            UIManager.Instance.ContextMenuManager.AddDynamicEntity(
                MenuEntityType.Parent,
                parentText,
                false,
                null,
                null,
                1.2f,
                null,
                parent);

            // Each child receives a list holding the parent's display text, which ties it to the
            // Set Unit To entry.
            List<string> parentStringList = new List<string>() { parentText };
            foreach (string unit in listUnits)
            {
                // Each child operation keeps the selected cells and its unit, so choosing the
                // entry applies that unit to the selection.
                DynamicGuiOperation child = new SetUnitOperation(selectedItems, unit);

                UIManager.Instance.ContextMenuManager.AddDynamicEntity(
                    MenuEntityType.Child,
                    unit,
                    false,
                    null,
                    null,
                    1.0f,
                    parentStringList,
                    child);
            }
        }

        /// <summary>
        /// Returns true only when the selected files report a single shared value, Cylindrical.
        /// </summary>
        private static bool IsCoordinateSystemTypeCylindrical(IEnumerable<DataSpecificationModel.RowHelper> listRowHelpers)
        {
            IEnumerable<DataReference> listSelectedFileRefs =
                            listRowHelpers.Select(rowhelper => rowhelper.FileDataProperty);

            bool valuesAreDifferent = false;
            CoordinateSystemType coordinateSystem = PropertyHelper.GetPropertyValue<CoordinateSystemType>(
                                                        listSelectedFileRefs,
                                                        "CoordinateSystemType",
                                                        ref valuesAreDifferent);

            // Mixed coordinate systems give false even when one of them is Cylindrical.
            if (valuesAreDifferent || coordinateSystem != CoordinateSystemType.Cylindrical)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method to show the dropdown and update the UI manager with event for setting entity.
        /// </summary>
        /// <param name="selectedItems"></param>
        /// <returns></returns>
        private static void ShowSetDataTypeToSubMenu(List<DataSpecificationModel.RowHelper> selectedItems)
        {
            // The order of this list is the order of the menu entries; Z Coordinate is inserted
            // right after Y Coordinate only when CanShowZCooridnate allows it.
            List<string> subMenus = new List<string>() { "Not Used", "X Coordinate", "Y Coordinate" };
            if(CanShowZCooridnate(selectedItems))
            {
                subMenus.Add("Z Coordinate");
            }
            subMenus.Add("Node ID");
            subMenus.Add("Element ID");
            subMenus.Add("Temperature");
            subMenus.Add("Pressure");
            subMenus.Add("Heat Transfer Coefficient");
            subMenus.Add("Thickness");
            subMenus.Add("Heat Flux");
            subMenus.Add("Heat Generation");
            subMenus.Add("Heat Rate");
            subMenus.Add("Displacement");
            subMenus.Add("Force");
            subMenus.Add("Stress");
            subMenus.Add("Strain");
            subMenus.Add("Body Force Density");

            // The query result is unboxed to bool directly, so a null result throws
            // NullReferenceException and a value of another type throws InvalidCastException.
            bool showBetaOptions = (bool)GetPreferenceValueQuery.InvokeAndWait(CurrentContext.AsQueryContext, "ShowBetaOptions");
            if (showBetaOptions)
                subMenus.Add("Velocity");
            // The parent entry is added before any child, as in the unit submenu.
            string parentText = Message.Format("Set Data Type To");

            DynamicGuiOperation parent = new DynamicGuiOperation();

            UIManager.Instance.ContextMenuManager.AddDynamicEntity(
                MenuEntityType.Parent,
                parentText,
                false,
                null,
                null,
                1.1f,
                null,
                parent);

            List<string> stringList = new List<string>() { parentText };
            foreach (string subMenuEntry in subMenus)
            {
                // Only the displayed text is translated; the operation gets the untranslated
                // entry, so the value it stores stays the English key.
                string dataType = GetTranslatedDataType(subMenuEntry);
                DynamicGuiOperation child = new SetDataTypeOperation(selectedItems, subMenuEntry);

                UIManager.Instance.ContextMenuManager.AddDynamicEntity(
                    MenuEntityType.Child,
                    dataType,
                    false,
                    null,
                    null,
                    1.0f,
                    stringList,
                    child);
            }
        }

        /// <summary>
        /// Method to Start Event Listening for given Workspace
        /// </summary>
        /// <param name="workspace">Current Workspace</param>
        private static void StartEventListening(Workspace workspace)
        {
            // Starts listening on each model attached to the workspace; a model not yet created is
            // skipped.
            FilesOutlineModel filesOutlineModel = GetFilesOutlineModel(workspace);
            if (filesOutlineModel != null)
            {
                filesOutlineModel.StartEventListening();
            }

            FilePropertiesModel filePropertyModel = GetFilePropertiesModel(workspace);
            if (filePropertyModel != null)
            {
                filePropertyModel.StartEventListening();
            }

            DataSpecificationModel dataSpecificationModel = GetDataSpecificationModel(workspace);
            if (dataSpecificationModel != null)
            {
                dataSpecificationModel.StartEventListening();
            }

            PreviewModel previewModel = GetPreviewModel(workspace);
            if (previewModel != null)
            {
                previewModel.StartEventListening();
            }
        }

        /// <summary>
        /// Method to Stop Event Listening for given Workspace
        /// </summary>
        /// <param name="workspace">Current Workspace</param>
        private static void StopEventListening(Workspace workspace)
        {
            // The same walk as StartEventListening, stopping each attached model.
            FilesOutlineModel filesOutlineModel = GetFilesOutlineModel(workspace);
            if (filesOutlineModel != null)
            {
                filesOutlineModel.StopEventListening();
            }

            FilePropertiesModel filePropertyModel = GetFilePropertiesModel(workspace);
            if (filePropertyModel != null)
            {
                filePropertyModel.StopEventListening();
            }

            DataSpecificationModel dataSpecificationModel = GetDataSpecificationModel(workspace);
            if (dataSpecificationModel != null)
            {
                dataSpecificationModel.StopEventListening();
            }

            PreviewModel columnPreviewModel = GetPreviewModel(workspace);
            if (columnPreviewModel != null)
            {
                columnPreviewModel.StopEventListening();
            }
        }

        /// <summary>
        /// Before the base design point changes in an interactive session, detaches the models from
        /// each workspace whose current tab is owned by an external load setup.
        /// </summary>
        private void Framework_DesignPointAboutToChange(System.Object sender, Melmedex.Addins.Infrastructure.Events.FrameworkEventArgs e)
        {
            // The event data is unboxed to bool directly, so the event must carry
            // ChangeBaseDesignPoint as a bool.
            bool isChangeBaseDesignPoint = (bool)e.EventInformation.GetData("ChangeBaseDesignPoint");

            if (isChangeBaseDesignPoint && UIManager.IsRunningInteractively)
            {
                IEnumerable<Workspace> workspaces = UIManager.Instance.AllWorkspaces;

                foreach (Workspace workspace in workspaces ?? Enumerable.Empty<Workspace>())
                {
                    // The tab owner is compared through its string form against the external load
                    // container type; external model tabs are not matched.
                    if ((workspace.CurrentTab.Owner != null) && (workspace.CurrentTab.Owner.ToString() == SubLayout))
                    {
                        EndEditing(workspace);
                    }
                }
            }
        }
        /// <summary>
        /// The counterpart of Framework_DesignPointAboutToChange: after the base design point
        /// changes, workspaces on an external load tab are bound again.
        /// </summary>
        private void Framework_DesignPointChanged(System.Object sender, Melmedex.Addins.Infrastructure.Events.FrameworkEventArgs e)
        {
            bool isChangeBaseDesignPoint = (bool)e.EventInformation.GetData("ChangeBaseDesignPoint");

            if (isChangeBaseDesignPoint && UIManager.IsRunningInteractively)
            {
                IEnumerable<Workspace> workspaces = UIManager.Instance.AllWorkspaces;

                foreach (Workspace workspace in workspaces ?? Enumerable.Empty<Workspace>())
                {
                    if ((workspace.CurrentTab.Owner != null) && (workspace.CurrentTab.Owner.ToString() == SubLayout))
                    {
                        // The workspace's active view is passed to StartEditing, which resolves
                        // the setup container from it.
                        StartEditing(workspace.ActiveView);

                    }
                }
            }
        }

        private void EventsPersistenceStateChanged(Object sender, PersistenceActionsEventArgs e)
        {
            PersistenceActions result = e.Action;
           
        }
    }
}

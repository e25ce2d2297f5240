namespace Ru.RPM.Localization.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ru.RPM.Localization.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AboutPlanningModule {
            get {
                return ResourceManager.GetString("AboutPlanningModule", resourceCulture);
            }
        }
        
        public static string AccessDenied {
            get {
                return ResourceManager.GetString("AccessDenied", resourceCulture);
            }
        }
        
        public static string AccessHeader {
            get {
                return ResourceManager.GetString("AccessHeader", resourceCulture);
            }
        }
        
        public static string AccessLevel {
            get {
                return ResourceManager.GetString("AccessLevel", resourceCulture);
            }
        }
        
        public static string AccessRights {
            get {
                return ResourceManager.GetString("AccessRights", resourceCulture);
            }
        }
        
        public static string AccessRightsEditing {
            get {
                return ResourceManager.GetString("AccessRightsEditing", resourceCulture);
            }
        }
        
        public static string AccessRightsNotAssigned {
            get {
                return ResourceManager.GetString("AccessRightsNotAssigned", resourceCulture);
            }
        }
        
        public static string AccessToFileDenied {
            get {
                return ResourceManager.GetString("AccessToFileDenied", resourceCulture);
            }
        }
        
        public static string AccessToFileFailed {
            get {
                return ResourceManager.GetString("AccessToFileFailed", resourceCulture);
            }
        }
        
        public static string Actual {
            get {
                return ResourceManager.GetString("Actual", resourceCulture);
            }
        }
        
        public static string Actual1 {
            get {
                return ResourceManager.GetString("Actual1", resourceCulture);
            }
        }
        
        public static string ActualEffort {
            get {
                return ResourceManager.GetString("ActualEffort", resourceCulture);
            }
        }
        
        public static string ActualEffortFull {
            get {
                return ResourceManager.GetString("ActualEffortFull", resourceCulture);
            }
        }
        
        public static string ActualEffortHeader {
            get {
                return ResourceManager.GetString("ActualEffortHeader", resourceCulture);
            }
        }
        
        public static string ActualEnd {
            get {
                return ResourceManager.GetString("ActualEnd", resourceCulture);
            }
        }
        
        public static string ActualEndHeader {
            get {
                return ResourceManager.GetString("ActualEndHeader", resourceCulture);
            }
        }
        
        public static string ActualProgress {
            get {
                return ResourceManager.GetString("ActualProgress", resourceCulture);
            }
        }
        
        public static string ActualStart {
            get {
                return ResourceManager.GetString("ActualStart", resourceCulture);
            }
        }
        
        public static string ActualStartHeader {
            get {
                return ResourceManager.GetString("ActualStartHeader", resourceCulture);
            }
        }
        
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }

        public static string AddAttachment {
            get {
                return ResourceManager.GetString("AddAttachment", resourceCulture);
            }
        }
        
        public static string AddCompany {
            get {
                return ResourceManager.GetString("AddCompany", resourceCulture);
            }
        }
        
        public static string AddDepartment {
            get {
                return ResourceManager.GetString("AddDepartment", resourceCulture);
            }
        }
        
        public static string Additionally {
            get {
                return ResourceManager.GetString("Additionally", resourceCulture);
            }
        }
        
        public static string AddMileStone {
            get {
                return ResourceManager.GetString("AddMileStone", resourceCulture);
            }
        }
        
        public static string AddPlan {
            get {
                return ResourceManager.GetString("AddPlan", resourceCulture);
            }
        }
        
        public static string AddPost {
            get {
                return ResourceManager.GetString("AddPost", resourceCulture);
            }
        }
        
        public static string AddResources {
            get {
                return ResourceManager.GetString("AddResources", resourceCulture);
            }
        }
        
        public static string AddSubWork {
            get {
                return ResourceManager.GetString("AddSubWork", resourceCulture);
            }
        }
        
        public static string AddSummaryWork {
            get {
                return ResourceManager.GetString("AddSummaryWork", resourceCulture);
            }
        }
        
        public static string AddTemplate {
            get {
                return ResourceManager.GetString("AddTemplate", resourceCulture);
            }
        }
        
        public static string AddWork {
            get {
                return ResourceManager.GetString("AddWork", resourceCulture);
            }
        }
        
        public static string AddWork1 {
            get {
                return ResourceManager.GetString("AddWork1", resourceCulture);
            }
        }
        
        public static string AddWorkIntoDictionary {
            get {
                return ResourceManager.GetString("AddWorkIntoDictionary", resourceCulture);
            }
        }
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string AllPlans {
            get {
                return ResourceManager.GetString("AllPlans", resourceCulture);
            }
        }
        
        public static string AllWorksForSelectedResources {
            get {
                return ResourceManager.GetString("AllWorksForSelectedResources", resourceCulture);
            }
        }
        
        public static string ALowerCase {
            get {
                return ResourceManager.GetString("ALowerCase", resourceCulture);
            }
        }
        
        public static string AlreadyAttach {
            get {
                return ResourceManager.GetString("AlreadyAttach", resourceCulture);
            }
        }
        
        public static string AlreadyExist {
            get {
                return ResourceManager.GetString("AlreadyExist", resourceCulture);
            }
        }
        
        public static string ApplyFromDate {
            get {
                return ResourceManager.GetString("ApplyFromDate", resourceCulture);
            }
        }
        
        public static string ApplyToAllConflicts {
            get {
                return ResourceManager.GetString("ApplyToAllConflicts", resourceCulture);
            }
        }
        
        public static string Approve {
            get {
                return ResourceManager.GetString("Approve", resourceCulture);
            }
        }
        
        public static string ApprovedPlan {
            get {
                return ResourceManager.GetString("ApprovedPlan", resourceCulture);
            }
        }
        
        public static string Archive {
            get {
                return ResourceManager.GetString("Archive", resourceCulture);
            }
        }
        
        public static string ArchivedHeader {
            get {
                return ResourceManager.GetString("ArchivedHeader", resourceCulture);
            }
        }
        
        public static string ArgumentExceptionUnknownType {
            get {
                return ResourceManager.GetString("ArgumentExceptionUnknownType", resourceCulture);
            }
        }
        
        public static string Attach {
            get {
                return ResourceManager.GetString("Attach", resourceCulture);
            }
        }
        
        public static string AttachedByOtherUserQuestion {
            get {
                return ResourceManager.GetString("AttachedByOtherUserQuestion", resourceCulture);
            }
        }
        
        public static string AttachedPlan {
            get {
                return ResourceManager.GetString("AttachedPlan", resourceCulture);
            }
        }
        
        public static string AttachFailed {
            get {
                return ResourceManager.GetString("AttachFailed", resourceCulture);
            }
        }
        
        public static string Attachment {
            get {
                return ResourceManager.GetString("Attachment", resourceCulture);
            }
        }
        
        public static string AttachmentName {
            get {
                return ResourceManager.GetString("AttachmentName", resourceCulture);
            }
        }
        
        public static string Attachments {
            get {
                return ResourceManager.GetString("Attachments", resourceCulture);
            }
        }
        
        public static string AttachmentType {
            get {
                return ResourceManager.GetString("AttachmentType", resourceCulture);
            }
        }
        
        public static string AuthorHeader {
            get {
                return ResourceManager.GetString("AuthorHeader", resourceCulture);
            }
        }
        
        public static string AutoPlanMode {
            get {
                return ResourceManager.GetString("AutoPlanMode", resourceCulture);
            }
        }
        
        public static string AvailableActions {
            get {
                return ResourceManager.GetString("AvailableActions", resourceCulture);
            }
        }
        
        public static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }
        
        public static string BackTaskToCompletion {
            get {
                return ResourceManager.GetString("BackTaskToCompletion", resourceCulture);
            }
        }
        
        public static string BackToCompletion {
            get {
                return ResourceManager.GetString("BackToCompletion", resourceCulture);
            }
        }
        
        public static string BaseCost {
            get {
                return ResourceManager.GetString("BaseCost", resourceCulture);
            }
        }
        
        public static string BaseCostHeader {
            get {
                return ResourceManager.GetString("BaseCostHeader", resourceCulture);
            }
        }
        
        public static string BaseDurationHeader {
            get {
                return ResourceManager.GetString("BaseDurationHeader", resourceCulture);
            }
        }
        
        public static string BaseEnd {
            get {
                return ResourceManager.GetString("BaseEnd", resourceCulture);
            }
        }
        
        public static string BaseEndBeforeStart {
            get {
                return ResourceManager.GetString("BaseEndBeforeStart", resourceCulture);
            }
        }
        
        public static string BaseEndHeader {
            get {
                return ResourceManager.GetString("BaseEndHeader", resourceCulture);
            }
        }
        
        public static string BasePlanHeader {
            get {
                return ResourceManager.GetString("BasePlanHeader", resourceCulture);
            }
        }
        
        public static string BasePlansHeader {
            get {
                return ResourceManager.GetString("BasePlansHeader", resourceCulture);
            }
        }
        
        public static string BaseStart {
            get {
                return ResourceManager.GetString("BaseStart", resourceCulture);
            }
        }
        
        public static string BaseStartAfterEnd {
            get {
                return ResourceManager.GetString("BaseStartAfterEnd", resourceCulture);
            }
        }
        
        public static string BaseStartHeader {
            get {
                return ResourceManager.GetString("BaseStartHeader", resourceCulture);
            }
        }
        
        public static string Basket {
            get {
                return ResourceManager.GetString("Basket", resourceCulture);
            }
        }
        
        public static string Before {
            get {
                return ResourceManager.GetString("Before", resourceCulture);
            }
        }
        
        public static string BindWorks {
            get {
                return ResourceManager.GetString("BindWorks", resourceCulture);
            }
        }
        
        public static string BlockedDocByUser {
            get {
                return ResourceManager.GetString("BlockedDocByUser", resourceCulture);
            }
        }
        
        public static string Break {
            get {
                return ResourceManager.GetString("Break", resourceCulture);
            }
        }
        
        public static string BreakTask {
            get {
                return ResourceManager.GetString("BreakTask", resourceCulture);
            }
        }
        
        public static string By {
            get {
                return ResourceManager.GetString("By", resourceCulture);
            }
        }
        
        public static string ByLoadPercent {
            get {
                return ResourceManager.GetString("ByLoadPercent", resourceCulture);
            }
        }
        
        public static string ByWidth {
            get {
                return ResourceManager.GetString("ByWidth", resourceCulture);
            }
        }
        
        public static string CalendarHeader {
            get {
                return ResourceManager.GetString("CalendarHeader", resourceCulture);
            }
        }
        
        public static string Calendars {
            get {
                return ResourceManager.GetString("Calendars", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        public static string Cancel1 {
            get {
                return ResourceManager.GetString("Cancel1", resourceCulture);
            }
        }
        
        public static string CannotChangeResource {
            get {
                return ResourceManager.GetString("CannotChangeResource", resourceCulture);
            }
        }
        
        public static string CannotChangeResourceWithoutResource {
            get {
                return ResourceManager.GetString("CannotChangeResourceWithoutResource", resourceCulture);
            }
        }
        
        public static string CannotGetInfomationAboutSubplan {
            get {
                return ResourceManager.GetString("CannotGetInfomationAboutSubplan", resourceCulture);
            }
        }
        
        public static string CannotLoadSubplan {
            get {
                return ResourceManager.GetString("CannotLoadSubplan", resourceCulture);
            }
        }
        
        public static string CantForMySelf {
            get {
                return ResourceManager.GetString("CantForMySelf", resourceCulture);
            }
        }
        
        public static string CauseOfGivenTaskFailure {
            get {
                return ResourceManager.GetString("CauseOfGivenTaskFailure", resourceCulture);
            }
        }
        
        public static string ChangeTask {
            get {
                return ResourceManager.GetString("ChangeTask", resourceCulture);
            }
        }
        
        public static string ChangeWorkResourceInPlan {
            get {
                return ResourceManager.GetString("ChangeWorkResourceInPlan", resourceCulture);
            }
        }
        
        public static string CheckPlanOutFailed {
            get {
                return ResourceManager.GetString("CheckPlanOutFailed", resourceCulture);
            }
        }
        
        public static string Chief {
            get {
                return ResourceManager.GetString("Chief", resourceCulture);
            }
        }
        
        public static string ChooseResources {
            get {
                return ResourceManager.GetString("ChooseResources", resourceCulture);
            }
        }
        
        public static string CommentHeader {
            get {
                return ResourceManager.GetString("CommentHeader", resourceCulture);
            }
        }
        
        public static string CompileHeader {
            get {
                return ResourceManager.GetString("CompileHeader", resourceCulture);
            }
        }
        
        public static string CompileStage {
            get {
                return ResourceManager.GetString("CompileStage", resourceCulture);
            }
        }
        
        public static string Complete {
            get {
                return ResourceManager.GetString("Complete", resourceCulture);
            }
        }
        
        public static string CompleteAllTasks {
            get {
                return ResourceManager.GetString("CompleteAllTasks", resourceCulture);
            }
        }
        
        public static string Completed {
            get {
                return ResourceManager.GetString("Completed", resourceCulture);
            }
        }
        
        public static string Completed1 {
            get {
                return ResourceManager.GetString("Completed1", resourceCulture);
            }
        }
        
        public static string CompleteHeader {
            get {
                return ResourceManager.GetString("CompleteHeader", resourceCulture);
            }
        }
        
        public static string CompleteHeader1 {
            get {
                return ResourceManager.GetString("CompleteHeader1", resourceCulture);
            }
        }
        
        public static string CompleteHeader2 {
            get {
                return ResourceManager.GetString("CompleteHeader2", resourceCulture);
            }
        }
        
        public static string CompletePlan {
            get {
                return ResourceManager.GetString("CompletePlan", resourceCulture);
            }
        }
        
        public static string CompleteTask {
            get {
                return ResourceManager.GetString("CompleteTask", resourceCulture);
            }
        }
        
        public static string CompletingWork {
            get {
                return ResourceManager.GetString("CompletingWork", resourceCulture);
            }
        }
        
        public static string ConfirmFinished {
            get {
                return ResourceManager.GetString("ConfirmFinished", resourceCulture);
            }
        }
        
        public static string ConfirmFinishedTask {
            get {
                return ResourceManager.GetString("ConfirmFinishedTask", resourceCulture);
            }
        }
        
        public static string ConnectionCreating {
            get {
                return ResourceManager.GetString("ConnectionCreating", resourceCulture);
            }
        }
        
        public static string ConsiderChiefWorkHours {
            get {
                return ResourceManager.GetString("ConsiderChiefWorkHours", resourceCulture);
            }
        }
        
        public static string ConsiderChiefWorkHoursPercent {
            get {
                return ResourceManager.GetString("ConsiderChiefWorkHoursPercent", resourceCulture);
            }
        }
        
        public static string ContinueStopTask {
            get {
                return ResourceManager.GetString("ContinueStopTask", resourceCulture);
            }
        }
        
        public static string Copy {
            get {
                return ResourceManager.GetString("Copy", resourceCulture);
            }
        }

        public static string Copy1 {
            get {
                return ResourceManager.GetString("Copy1", resourceCulture);
            }
        }
        
        public static string CopyBy {
            get {
                return ResourceManager.GetString("CopyBy", resourceCulture);
            }
        }
        
        public static string CorrectionDate {
            get {
                return ResourceManager.GetString("CorrectionDate", resourceCulture);
            }
        }
        
        public static string Correspondence {
            get {
                return ResourceManager.GetString("Correspondence", resourceCulture);
            }
        }
        
        public static string CostHeader {
            get {
                return ResourceManager.GetString("CostHeader", resourceCulture);
            }
        }
        
        public static string CostMustBePositive {
            get {
                return ResourceManager.GetString("CostMustBePositive", resourceCulture);
            }
        }
        
        public static string Create {
            get {
                return ResourceManager.GetString("Create", resourceCulture);
            }
        }
        
        public static string CreateNewCalendar {
            get {
                return ResourceManager.GetString("CreateNewCalendar", resourceCulture);
            }
        }
        
        public static string CreationTimeHeader {
            get {
                return ResourceManager.GetString("CreationTimeHeader", resourceCulture);
            }
        }
        
        public static string CriticalPath {
            get {
                return ResourceManager.GetString("CriticalPath", resourceCulture);
            }
        }
        
        public static string CriticalTime {
            get {
                return ResourceManager.GetString("CriticalTime", resourceCulture);
            }
        }
        
        public static string CriticalTimeHeader {
            get {
                return ResourceManager.GetString("CriticalTimeHeader", resourceCulture);
            }
        }
        
        public static string CurrentUsersHeader {
            get {
                return ResourceManager.GetString("CurrentUsersHeader", resourceCulture);
            }
        }
        
        public static string Cut {
            get {
                return ResourceManager.GetString("Cut", resourceCulture);
            }
        }
        
        public static string DashBoard {
            get {
                return ResourceManager.GetString("DashBoard", resourceCulture);
            }
        }
        
        public static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        public static string DateHeader {
            get {
                return ResourceManager.GetString("DateHeader", resourceCulture);
            }
        }
        
        public static string Day {
            get {
                return ResourceManager.GetString("Day", resourceCulture);
            }
        }
        
        public static string Day2 {
            get {
                return ResourceManager.GetString("Day2", resourceCulture);
            }
        }
        
        public static string Days {
            get {
                return ResourceManager.GetString("Days", resourceCulture);
            }
        }
        
        public static string DecreaseLevel {
            get {
                return ResourceManager.GetString("DecreaseLevel", resourceCulture);
            }
        }
        
        public static string DeleteDependency {
            get {
                return ResourceManager.GetString("DeleteDependency", resourceCulture);
            }
        }
        
        public static string DeletedHeader {
            get {
                return ResourceManager.GetString("DeletedHeader", resourceCulture);
            }
        }
        
        public static string DeletedPlanWarningMessagePart1 {
            get {
                return ResourceManager.GetString("DeletedPlanWarningMessagePart1", resourceCulture);
            }
        }
        
        public static string DeletedPlanWarningMessagePart2 {
            get {
                return ResourceManager.GetString("DeletedPlanWarningMessagePart2", resourceCulture);
            }
        }
        
        public static string DescriptionHeader {
            get {
                return ResourceManager.GetString("DescriptionHeader", resourceCulture);
            }
        }
        
        public static string DiagramWidth {
            get {
                return ResourceManager.GetString("DiagramWidth", resourceCulture);
            }
        }
        
        public static string DirectoryNotFoundExceptionReportBuilder {
            get {
                return ResourceManager.GetString("DirectoryNotFoundExceptionReportBuilder", resourceCulture);
            }
        }
        
        public static string Display {
            get {
                return ResourceManager.GetString("Display", resourceCulture);
            }
        }
        
        public static string DisplaySettings {
            get {
                return ResourceManager.GetString("DisplaySettings", resourceCulture);
            }
        }
        
        public static string DocumentPreparation {
            get {
                return ResourceManager.GetString("DocumentPreparation", resourceCulture);
            }
        }

        public static string DocumentPreparation1 {
            get {
                return ResourceManager.GetString("DocumentPreparation1", resourceCulture);
            }
        }
        
        public static string Down {
            get {
                return ResourceManager.GetString("Down", resourceCulture);
            }
        }
        
        public static string Duration {
            get {
                return ResourceManager.GetString("Duration", resourceCulture);
            }
        }
        
        public static string DurationHeader {
            get {
                return ResourceManager.GetString("DurationHeader", resourceCulture);
            }
        }
        
        public static string Edition {
            get {
                return ResourceManager.GetString("Edition", resourceCulture);
            }
        }
        
        public static string EditResources {
            get {
                return ResourceManager.GetString("EditResources", resourceCulture);
            }
        }
        
        public static string EditUserRights {
            get {
                return ResourceManager.GetString("EditUserRights", resourceCulture);
            }
        }
        
        public static string EditWork {
            get {
                return ResourceManager.GetString("EditWork", resourceCulture);
            }
        }
        
        public static string Effort {
            get {
                return ResourceManager.GetString("Effort", resourceCulture);
            }
        }
        
        public static string EffortHeader {
            get {
                return ResourceManager.GetString("EffortHeader", resourceCulture);
            }
        }
        
        public static string EmployeesLoad {
            get {
                return ResourceManager.GetString("EmployeesLoad", resourceCulture);
            }
        }
        
        public static string End {
            get {
                return ResourceManager.GetString("End", resourceCulture);
            }
        }
        
        public static string End1 {
            get {
                return ResourceManager.GetString("End1", resourceCulture);
            }
        }
        
        public static string EndDateHeader {
            get {
                return ResourceManager.GetString("EndDateHeader", resourceCulture);
            }
        }
        
        public static string EndHeader {
            get {
                return ResourceManager.GetString("EndHeader", resourceCulture);
            }
        }
        
        public static string EndTime {
            get {
                return ResourceManager.GetString("EndTime", resourceCulture);
            }
        }
        
        public static string EndTimeHeader {
            get {
                return ResourceManager.GetString("EndTimeHeader", resourceCulture);
            }
        }
        
        public static string EnterDate {
            get {
                return ResourceManager.GetString("EnterDate", resourceCulture);
            }
        }
        
        public static string EnterValue {
            get {
                return ResourceManager.GetString("EnterValue", resourceCulture);
            }
        }
        
        public static string EntirePage {
            get {
                return ResourceManager.GetString("EntirePage", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string ErrorAddPlan {
            get {
                return ResourceManager.GetString("ErrorAddPlan", resourceCulture);
            }
        }
        
        public static string ErrorAttributeType {
            get {
                return ResourceManager.GetString("ErrorAttributeType", resourceCulture);
            }
        }
        
        public static string ErrorBindingData {
            get {
                return ResourceManager.GetString("ErrorBindingData", resourceCulture);
            }
        }
        
        public static string ErrorCannotGetVersionForChanges {
            get {
                return ResourceManager.GetString("ErrorCannotGetVersionForChanges", resourceCulture);
            }
        }
        
        public static string ErrorChangePlanStatus {
            get {
                return ResourceManager.GetString("ErrorChangePlanStatus", resourceCulture);
            }
        }
        
        public static string ErrorCheckOutForSavePlan {
            get {
                return ResourceManager.GetString("ErrorCheckOutForSavePlan", resourceCulture);
            }
        }
        
        public static string ErrorCheckPlanIn {
            get {
                return ResourceManager.GetString("ErrorCheckPlanIn", resourceCulture);
            }
        }
        
        public static string ErrorCheckPlanVersionOut {
            get {
                return ResourceManager.GetString("ErrorCheckPlanVersionOut", resourceCulture);
            }
        }
        
        public static string ErrorCheckValue {
            get {
                return ResourceManager.GetString("ErrorCheckValue", resourceCulture);
            }
        }
        
        public static string ErrorConvert {
            get {
                return ResourceManager.GetString("ErrorConvert", resourceCulture);
            }
        }
        
        public static string ErrorCreateCopyPlan {
            get {
                return ResourceManager.GetString("ErrorCreateCopyPlan", resourceCulture);
            }
        }
        
        public static string ErrorCreateTask {
            get {
                return ResourceManager.GetString("ErrorCreateTask", resourceCulture);
            }
        }
        
        public static string ErrorGetAccesToObject {
            get {
                return ResourceManager.GetString("ErrorGetAccesToObject", resourceCulture);
            }
        }
        
        public static string ErrorGetDocuments {
            get {
                return ResourceManager.GetString("ErrorGetDocuments", resourceCulture);
            }
        }
        
        public static string ErrorGetInfoAboutTask {
            get {
                return ResourceManager.GetString("ErrorGetInfoAboutTask", resourceCulture);
            }
        }
        
        public static string ErrorGetPlanInWork {
            get {
                return ResourceManager.GetString("ErrorGetPlanInWork", resourceCulture);
            }
        }
        
        public static string ErrorGetPlanVersion {
            get {
                return ResourceManager.GetString("ErrorGetPlanVersion", resourceCulture);
            }
        }
        
        public static string ErrorGettingLicense {
            get {
                return ResourceManager.GetString("ErrorGettingLicense", resourceCulture);
            }
        }
        
        public static string ErrorGiveTask {
            get {
                return ResourceManager.GetString("ErrorGiveTask", resourceCulture);
            }
        }
        
        public static string ErrorInitializeDirectories {
            get {
                return ResourceManager.GetString("ErrorInitializeDirectories", resourceCulture);
            }
        }
        
        public static string ErrorLoadPlan {
            get {
                return ResourceManager.GetString("ErrorLoadPlan", resourceCulture);
            }
        }
        
        public static string ErrorLoadPlansFrom {
            get {
                return ResourceManager.GetString("ErrorLoadPlansFrom", resourceCulture);
            }
        }
        
        public static string ErrorLoadSheduleResources {
            get {
                return ResourceManager.GetString("ErrorLoadSheduleResources", resourceCulture);
            }
        }
        
        public static string ErrorNotFoundLink {
            get {
                return ResourceManager.GetString("ErrorNotFoundLink", resourceCulture);
            }
        }
        
        public static string ErrorNotLicense {
            get {
                return ResourceManager.GetString("ErrorNotLicense", resourceCulture);
            }
        }
        
        public static string ErrorPlanBlockedByOtherUser {
            get {
                return ResourceManager.GetString("ErrorPlanBlockedByOtherUser", resourceCulture);
            }
        }
        
        public static string ErrorPlanCheckoutOtherUser {
            get {
                return ResourceManager.GetString("ErrorPlanCheckoutOtherUser", resourceCulture);
            }
        }
        
        public static string ErrorSaveFile {
            get {
                return ResourceManager.GetString("ErrorSaveFile", resourceCulture);
            }
        }
        
        public static string ErrorSaveSheduleResources {
            get {
                return ResourceManager.GetString("ErrorSaveSheduleResources", resourceCulture);
            }
        }
        
        public static string ErrorTryDeletePlan {
            get {
                return ResourceManager.GetString("ErrorTryDeletePlan", resourceCulture);
            }
        }
        
        public static string ErrorTryGetNotExistPlan {
            get {
                return ResourceManager.GetString("ErrorTryGetNotExistPlan", resourceCulture);
            }
        }
        
        public static string ErrorUnknownStatusPlan {
            get {
                return ResourceManager.GetString("ErrorUnknownStatusPlan", resourceCulture);
            }
        }
        
        public static string ErrorUpdateAttribute {
            get {
                return ResourceManager.GetString("ErrorUpdateAttribute", resourceCulture);
            }
        }
        
        public static string ErrorUpdateAttributeValue {
            get {
                return ResourceManager.GetString("ErrorUpdateAttributeValue", resourceCulture);
            }
        }
        
        public static string ErrorUserRightForType {
            get {
                return ResourceManager.GetString("ErrorUserRightForType", resourceCulture);
            }
        }
        
        public static string ErrorUserRightNotExist {
            get {
                return ResourceManager.GetString("ErrorUserRightNotExist", resourceCulture);
            }
        }
        
        public static string ErrorWithConfiguration {
            get {
                return ResourceManager.GetString("ErrorWithConfiguration", resourceCulture);
            }
        }
        
        public static string ErrorWithMultiLink {
            get {
                return ResourceManager.GetString("ErrorWithMultiLink", resourceCulture);
            }
        }
        
        public static string Exceptions {
            get {
                return ResourceManager.GetString("Exceptions", resourceCulture);
            }
        }
        
        public static string Exceptions1 {
            get {
                return ResourceManager.GetString("Exceptions1", resourceCulture);
            }
        }
        
        public static string ExceptionsHeader {
            get {
                return ResourceManager.GetString("ExceptionsHeader", resourceCulture);
            }
        }
        
        public static string Execution {
            get {
                return ResourceManager.GetString("Execution", resourceCulture);
            }
        }
        
        public static string ExecutionExpired {
            get {
                return ResourceManager.GetString("ExecutionExpired", resourceCulture);
            }
        }
        
        public static string Executor {
            get {
                return ResourceManager.GetString("Executor", resourceCulture);
            }
        }
        
        public static string ExecutorHeader {
            get {
                return ResourceManager.GetString("ExecutorHeader", resourceCulture);
            }
        }
        
        public static string Expired {
            get {
                return ResourceManager.GetString("Expired", resourceCulture);
            }
        }
        
        public static string Expired1 {
            get {
                return ResourceManager.GetString("Expired1", resourceCulture);
            }
        }
        
        public static string ExportPlan {
            get {
                return ResourceManager.GetString("ExportPlan", resourceCulture);
            }
        }
        
        public static string ExportToMSExcel {
            get {
                return ResourceManager.GetString("ExportToMSExcel", resourceCulture);
            }
        }
        
        public static string ExportToMSProject {
            get {
                return ResourceManager.GetString("ExportToMSProject", resourceCulture);
            }
        }
        
        public static string ExportToMSWord {
            get {
                return ResourceManager.GetString("ExportToMSWord", resourceCulture);
            }
        }
        
        public static string Fact {
            get {
                return ResourceManager.GetString("Fact", resourceCulture);
            }
        }
        
        public static string Filter {
            get {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }
        
        public static string FiltersHeader {
            get {
                return ResourceManager.GetString("FiltersHeader", resourceCulture);
            }
        }
        
        public static string FinancialReport {
            get {
                return ResourceManager.GetString("FinancialReport", resourceCulture);
            }
        }
        
        public static string Finish {
            get {
                return ResourceManager.GetString("Finish", resourceCulture);
            }
        }
        
        public static string Finished {
            get {
                return ResourceManager.GetString("Finished", resourceCulture);
            }
        }
        
        public static string FinishHeader {
            get {
                return ResourceManager.GetString("FinishHeader", resourceCulture);
            }
        }
        
        public static string FinishTaskWork {
            get {
                return ResourceManager.GetString("FinishTaskWork", resourceCulture);
            }
        }
        
        public static string FinishWork {
            get {
                return ResourceManager.GetString("FinishWork", resourceCulture);
            }
        }
        
        public static string Fix {
            get {
                return ResourceManager.GetString("Fix", resourceCulture);
            }
        }
        
        public static string FixEndDate {
            get {
                return ResourceManager.GetString("FixEndDate", resourceCulture);
            }
        }
        
        public static string FixStartDate {
            get {
                return ResourceManager.GetString("FixStartDate", resourceCulture);
            }
        }
        
        public static string FixUsagePercent {
            get {
                return ResourceManager.GetString("FixUsagePercent", resourceCulture);
            }
        }
        
        public static string Free {
            get {
                return ResourceManager.GetString("Free", resourceCulture);
            }
        }
        
        public static string Free1 {
            get {
                return ResourceManager.GetString("Free1", resourceCulture);
            }
        }
        
        public static string Friday {
            get {
                return ResourceManager.GetString("Friday", resourceCulture);
            }
        }
        
        public static string FullDeletePlan {
            get {
                return ResourceManager.GetString("FullDeletePlan", resourceCulture);
            }
        }
        
        public static string GanttChart {
            get {
                return ResourceManager.GetString("GanttChart", resourceCulture);
            }
        }
        
        public static string GanttChartWithWorkList {
            get {
                return ResourceManager.GetString("GanttChartWithWorkList", resourceCulture);
            }
        }
        
        public static string GanttContainerException {
            get {
                return ResourceManager.GetString("GanttContainerException", resourceCulture);
            }
        }
        
        public static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        
        public static string GeneralData {
            get {
                return ResourceManager.GetString("GeneralData", resourceCulture);
            }
        }
        
        public static string Given {
            get {
                return ResourceManager.GetString("Given", resourceCulture);
            }
        }
        
        public static string GivenTask {
            get {
                return ResourceManager.GetString("GivenTask", resourceCulture);
            }
        }
        
        public static string GiveTaskToPlanning {
            get {
                return ResourceManager.GetString("GiveTaskToPlanning", resourceCulture);
            }
        }
        
        public static string GoToAttachment {
            get {
                return ResourceManager.GetString("GoToAttachment", resourceCulture);
            }
        }
        
        public static string GoToProject {
            get {
                return ResourceManager.GetString("GoToProject", resourceCulture);
            }
        }
        
        public static string GoToStartOfWork {
            get {
                return ResourceManager.GetString("GoToStartOfWork", resourceCulture);
            }
        }
        
        public static string GridViewAlwaysVisibleNewRow {
            get {
                return ResourceManager.GetString("GridViewAlwaysVisibleNewRow", resourceCulture);
            }
        }
        
        public static string GridViewClearFilter {
            get {
                return ResourceManager.GetString("GridViewClearFilter", resourceCulture);
            }
        }
        
        public static string GridViewFilter {
            get {
                return ResourceManager.GetString("GridViewFilter", resourceCulture);
            }
        }
        
        public static string GridViewFilterAnd {
            get {
                return ResourceManager.GetString("GridViewFilterAnd", resourceCulture);
            }
        }
        
        public static string GridViewFilterContains {
            get {
                return ResourceManager.GetString("GridViewFilterContains", resourceCulture);
            }
        }
        
        public static string GridViewFilterDoesNotContain {
            get {
                return ResourceManager.GetString("GridViewFilterDoesNotContain", resourceCulture);
            }
        }
        
        public static string GridViewFilterEndsWith {
            get {
                return ResourceManager.GetString("GridViewFilterEndsWith", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsContainedIn {
            get {
                return ResourceManager.GetString("GridViewFilterIsContainedIn", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsEmpty {
            get {
                return ResourceManager.GetString("GridViewFilterIsEmpty", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsEqualTo {
            get {
                return ResourceManager.GetString("GridViewFilterIsEqualTo", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsGreaterThan {
            get {
                return ResourceManager.GetString("GridViewFilterIsGreaterThan", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsGreaterThanOrEqualTo {
            get {
                return ResourceManager.GetString("GridViewFilterIsGreaterThanOrEqualTo", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsLessThan {
            get {
                return ResourceManager.GetString("GridViewFilterIsLessThan", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsLessThanOrEqualTo {
            get {
                return ResourceManager.GetString("GridViewFilterIsLessThanOrEqualTo", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsNotContainedIn {
            get {
                return ResourceManager.GetString("GridViewFilterIsNotContainedIn", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsNotEmpty {
            get {
                return ResourceManager.GetString("GridViewFilterIsNotEmpty", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsNotEqualTo {
            get {
                return ResourceManager.GetString("GridViewFilterIsNotEqualTo", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsNotNull {
            get {
                return ResourceManager.GetString("GridViewFilterIsNotNull", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsNull {
            get {
                return ResourceManager.GetString("GridViewFilterIsNull", resourceCulture);
            }
        }
        
        public static string GridViewFilterMatchCase {
            get {
                return ResourceManager.GetString("GridViewFilterMatchCase", resourceCulture);
            }
        }
        
        public static string GridViewFilterOr {
            get {
                return ResourceManager.GetString("GridViewFilterOr", resourceCulture);
            }
        }
        
        public static string GridViewFilterSelectAll {
            get {
                return ResourceManager.GetString("GridViewFilterSelectAll", resourceCulture);
            }
        }
        
        public static string GridViewFilterShowRowsWithValueThat {
            get {
                return ResourceManager.GetString("GridViewFilterShowRowsWithValueThat", resourceCulture);
            }
        }
        
        public static string GridViewFilterStartsWith {
            get {
                return ResourceManager.GetString("GridViewFilterStartsWith", resourceCulture);
            }
        }
        
        public static string GridViewGroupPanelText {
            get {
                return ResourceManager.GetString("GridViewGroupPanelText", resourceCulture);
            }
        }
        
        public static string GroupHeader {
            get {
                return ResourceManager.GetString("GroupHeader", resourceCulture);
            }
        }
        
        public static string GroupHeader1 {
            get {
                return ResourceManager.GetString("GroupHeader1", resourceCulture);
            }
        }
        
        public static string GroupingHeader {
            get {
                return ResourceManager.GetString("GroupingHeader", resourceCulture);
            }
        }
        
        public static string Hand {
            get {
                return ResourceManager.GetString("Hand", resourceCulture);
            }
        }
        
        public static string HasExpiredLicense {
            get {
                return ResourceManager.GetString("HasExpiredLicense", resourceCulture);
            }
        }
        
        public static string Header {
            get {
                return ResourceManager.GetString("Header", resourceCulture);
            }
        }
        
        public static string Hour {
            get {
                return ResourceManager.GetString("Hour", resourceCulture);
            }
        }
        
        public static string IExecutor {
            get {
                return ResourceManager.GetString("IExecutor", resourceCulture);
            }
        }
        
        public static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        public static string ImportBaseNotEqual {
            get {
                return ResourceManager.GetString("ImportBaseNotEqual", resourceCulture);
            }
        }
        
        public static string ImportError {
            get {
                return ResourceManager.GetString("ImportError", resourceCulture);
            }
        }
        
        public static string ImportErrorCapture {
            get {
                return ResourceManager.GetString("ImportErrorCapture", resourceCulture);
            }
        }
        
        public static string ImportExport {
            get {
                return ResourceManager.GetString("ImportExport", resourceCulture);
            }
        }
        
        public static string ImportFromLoodsman {
            get {
                return ResourceManager.GetString("ImportFromLoodsman", resourceCulture);
            }
        }
        
        public static string ImportFromMSProject {
            get {
                return ResourceManager.GetString("ImportFromMSProject", resourceCulture);
            }
        }
        
        public static string ImportingAcrhive {
            get {
                return ResourceManager.GetString("ImportingAcrhive", resourceCulture);
            }
        }
        
        public static string ImportingCalendars {
            get {
                return ResourceManager.GetString("ImportingCalendars", resourceCulture);
            }
        }
        
        public static string ImportingPlans {
            get {
                return ResourceManager.GetString("ImportingPlans", resourceCulture);
            }
        }
        
        public static string ImportingTemplates {
            get {
                return ResourceManager.GetString("ImportingTemplates", resourceCulture);
            }
        }
        
        public static string ImportingWorkDictionary {
            get {
                return ResourceManager.GetString("ImportingWorkDictionary", resourceCulture);
            }
        }
        
        public static string ImportPlan {
            get {
                return ResourceManager.GetString("ImportPlan", resourceCulture);
            }
        }
        
        public static string ImportUserRights {
            get {
                return ResourceManager.GetString("ImportUserRights", resourceCulture);
            }
        }
        
        public static string InArchive {
            get {
                return ResourceManager.GetString("InArchive", resourceCulture);
            }
        }
        
        public static string IncludeCompletedTasks {
            get {
                return ResourceManager.GetString("IncludeCompletedTasks", resourceCulture);
            }
        }
        
        public static string IncludeStartedTasks {
            get {
                return ResourceManager.GetString("IncludeStartedTasks", resourceCulture);
            }
        }
        
        public static string InconclusiveUser {
            get {
                return ResourceManager.GetString("InconclusiveUser", resourceCulture);
            }
        }
        
        public static string IncorrectPreviousPlanStatusArgumentException {
            get {
                return ResourceManager.GetString("IncorrectPreviousPlanStatusArgumentException", resourceCulture);
            }
        }
        
        public static string Increase {
            get {
                return ResourceManager.GetString("Increase", resourceCulture);
            }
        }
        
        public static string IncreaseLevel {
            get {
                return ResourceManager.GetString("IncreaseLevel", resourceCulture);
            }
        }
        
        public static string InDeveloping {
            get {
                return ResourceManager.GetString("InDeveloping", resourceCulture);
            }
        }
        
        public static string InFuture {
            get {
                return ResourceManager.GetString("InFuture", resourceCulture);
            }
        }
        
        public static string Initator {
            get {
                return ResourceManager.GetString("Initator", resourceCulture);
            }
        }
        
        public static string InitiatorHeader {
            get {
                return ResourceManager.GetString("InitiatorHeader", resourceCulture);
            }
        }
        
        public static string InPast {
            get {
                return ResourceManager.GetString("InPast", resourceCulture);
            }
        }
        
        public static string InvalidDayOfWeek {
            get {
                return ResourceManager.GetString("InvalidDayOfWeek", resourceCulture);
            }
        }
        
        public static string InvalidOperationExceptionInstanse {
            get {
                return ResourceManager.GetString("InvalidOperationExceptionInstanse", resourceCulture);
            }
        }
        
        public static string InvalidOperationExceptionMultiPage {
            get {
                return ResourceManager.GetString("InvalidOperationExceptionMultiPage", resourceCulture);
            }
        }
        
        public static string InvalidOperationExceptionNavigationManager {
            get {
                return ResourceManager.GetString("InvalidOperationExceptionNavigationManager", resourceCulture);
            }
        }
        
        public static string InvalidOperationExceptionNoneColumnType {
            get {
                return ResourceManager.GetString("InvalidOperationExceptionNoneColumnType", resourceCulture);
            }
        }
        
        public static string InWork {
            get {
                return ResourceManager.GetString("InWork", resourceCulture);
            }
        }
        
        public static string IResponsible {
            get {
                return ResourceManager.GetString("IResponsible", resourceCulture);
            }
        }
        
        public static string IssueTask {
            get {
                return ResourceManager.GetString("IssueTask", resourceCulture);
            }
        }
        
        public static string LastMonth {
            get {
                return ResourceManager.GetString("LastMonth", resourceCulture);
            }
        }
        
        public static string LastWeek {
            get {
                return ResourceManager.GetString("LastWeek", resourceCulture);
            }
        }
        
        public static string Launch {
            get {
                return ResourceManager.GetString("Launch", resourceCulture);
            }
        }
        
        public static string LeadToImpossibilityEditing {
            get {
                return ResourceManager.GetString("LeadToImpossibilityEditing", resourceCulture);
            }
        }
        
        public static string Left {
            get {
                return ResourceManager.GetString("Left", resourceCulture);
            }
        }
        
        public static string LessSevenDaysBeforeEnd {
            get {
                return ResourceManager.GetString("LessSevenDaysBeforeEnd", resourceCulture);
            }
        }
        
        public static string LessThreeDaysBeforeEnd {
            get {
                return ResourceManager.GetString("LessThreeDaysBeforeEnd", resourceCulture);
            }
        }
        
        public static string LimitedEditing {
            get {
                return ResourceManager.GetString("LimitedEditing", resourceCulture);
            }
        }
        
        public static string LinkWithTask {
            get {
                return ResourceManager.GetString("LinkWithTask", resourceCulture);
            }
        }
        
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        public static string LoadPlanFailed {
            get {
                return ResourceManager.GetString("LoadPlanFailed", resourceCulture);
            }
        }
        
        public static string Main {
            get {
                return ResourceManager.GetString("Main", resourceCulture);
            }
        }
        
        public static string ManualPlanMode {
            get {
                return ResourceManager.GetString("ManualPlanMode", resourceCulture);
            }
        }
        
        public static string MaximizeWorks {
            get {
                return ResourceManager.GetString("MaximizeWorks", resourceCulture);
            }
        }
        
        public static string MilestoneTaskName {
            get {
                return ResourceManager.GetString("MilestoneTaskName", resourceCulture);
            }
        }
        
        public static string Millimeter {
            get {
                return ResourceManager.GetString("Millimeter", resourceCulture);
            }
        }
        
        public static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }
        
        public static string Mine {
            get {
                return ResourceManager.GetString("Mine", resourceCulture);
            }
        }
        
        public static string MinimizeWorks {
            get {
                return ResourceManager.GetString("MinimizeWorks", resourceCulture);
            }
        }
        
        public static string MissDepartmentEmployee {
            get {
                return ResourceManager.GetString("MissDepartmentEmployee", resourceCulture);
            }
        }
        
        public static string MissLeader {
            get {
                return ResourceManager.GetString("MissLeader", resourceCulture);
            }
        }
        
        public static string MissResource {
            get {
                return ResourceManager.GetString("MissResource", resourceCulture);
            }
        }
        
        public static string ModificationTimeHeader {
            get {
                return ResourceManager.GetString("ModificationTimeHeader", resourceCulture);
            }
        }
        
        public static string Monday {
            get {
                return ResourceManager.GetString("Monday", resourceCulture);
            }
        }
        
        public static string MonetaryUnit {
            get {
                return ResourceManager.GetString("MonetaryUnit", resourceCulture);
            }
        }
        
        public static string Month {
            get {
                return ResourceManager.GetString("Month", resourceCulture);
            }
        }
        
        public static string MoveDown {
            get {
                return ResourceManager.GetString("MoveDown", resourceCulture);
            }
        }
        
        public static string MovePlanToBasketException {
            get {
                return ResourceManager.GetString("MovePlanToBasketException", resourceCulture);
            }
        }
        
        public static string MoveTasks {
            get {
                return ResourceManager.GetString("MoveTasks", resourceCulture);
            }
        }
        
        public static string MoveTasksToDate {
            get {
                return ResourceManager.GetString("MoveTasksToDate", resourceCulture);
            }
        }
        
        public static string MoveTasksToNewStartTime {
            get {
                return ResourceManager.GetString("MoveTasksToNewStartTime", resourceCulture);
            }
        }
        
        public static string MoveToDate {
            get {
                return ResourceManager.GetString("MoveToDate", resourceCulture);
            }
        }
        
        public static string MoveUp {
            get {
                return ResourceManager.GetString("MoveUp", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NameHeader {
            get {
                return ResourceManager.GetString("NameHeader", resourceCulture);
            }
        }
        
        public static string Navigation {
            get {
                return ResourceManager.GetString("Navigation", resourceCulture);
            }
        }
        
        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        public static string NewBasePlan {
            get {
                return ResourceManager.GetString("NewBasePlan", resourceCulture);
            }
        }
        
        public static string NewCalendar {
            get {
                return ResourceManager.GetString("NewCalendar", resourceCulture);
            }
        }
        
        public static string NewCompany {
            get {
                return ResourceManager.GetString("NewCompany", resourceCulture);
            }
        }
        
        public static string NewDepartment {
            get {
                return ResourceManager.GetString("NewDepartment", resourceCulture);
            }
        }
        
        public static string NewPost {
            get {
                return ResourceManager.GetString("NewPost", resourceCulture);
            }
        }
        
        public static string NewResource {
            get {
                return ResourceManager.GetString("NewResource", resourceCulture);
            }
        }
        
        public static string News {
            get {
                return ResourceManager.GetString("News", resourceCulture);
            }
        }
        
        public static string NewTaskName {
            get {
                return ResourceManager.GetString("NewTaskName", resourceCulture);
            }
        }
        
        public static string NewWork {
            get {
                return ResourceManager.GetString("NewWork", resourceCulture);
            }
        }
        
        public static string NextMonth {
            get {
                return ResourceManager.GetString("NextMonth", resourceCulture);
            }
        }
        
        public static string NextWeek {
            get {
                return ResourceManager.GetString("NextWeek", resourceCulture);
            }
        }
        
        public static string NoAccess {
            get {
                return ResourceManager.GetString("NoAccess", resourceCulture);
            }
        }
        
        public static string NoData {
            get {
                return ResourceManager.GetString("NoData", resourceCulture);
            }
        }
        
        public static string NoData1 {
            get {
                return ResourceManager.GetString("NoData1", resourceCulture);
            }
        }
        
        public static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        public static string NoneTask {
            get {
                return ResourceManager.GetString("NoneTask", resourceCulture);
            }
        }
        
        public static string NotCorrectNavigationFromTaskList {
            get {
                return ResourceManager.GetString("NotCorrectNavigationFromTaskList", resourceCulture);
            }
        }
        
        public static string NotCorrectSettingsMessage {
            get {
                return ResourceManager.GetString("NotCorrectSettingsMessage", resourceCulture);
            }
        }
        
        public static string NotCorrectSettingsTitle {
            get {
                return ResourceManager.GetString("NotCorrectSettingsTitle", resourceCulture);
            }
        }
        
        public static string NotDefined {
            get {
                return ResourceManager.GetString("NotDefined", resourceCulture);
            }
        }
        
        public static string NotDefined1 {
            get {
                return ResourceManager.GetString("NotDefined1", resourceCulture);
            }
        }
        
        public static string NotDefinedHeader {
            get {
                return ResourceManager.GetString("NotDefinedHeader", resourceCulture);
            }
        }
        
        public static string NotFoundElementOfPlan {
            get {
                return ResourceManager.GetString("NotFoundElementOfPlan", resourceCulture);
            }
        }
        
        public static string NotFoundLicense {
            get {
                return ResourceManager.GetString("NotFoundLicense", resourceCulture);
            }
        }
        
        public static string NotFoundSecurityKey {
            get {
                return ResourceManager.GetString("NotFoundSecurityKey", resourceCulture);
            }
        }
        
        public static string NotStarted {
            get {
                return ResourceManager.GetString("NotStarted", resourceCulture);
            }
        }
        
        public static string NumberHeader {
            get {
                return ResourceManager.GetString("NumberHeader", resourceCulture);
            }
        }
        
        public static string Of {
            get {
                return ResourceManager.GetString("Of", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string OnLaunchPlan {
            get {
                return ResourceManager.GetString("OnLaunchPlan", resourceCulture);
            }
        }
        
        public static string OnlyFromDictionary {
            get {
                return ResourceManager.GetString("OnlyFromDictionary", resourceCulture);
            }
        }
        
        public static string OnPlanBased {
            get {
                return ResourceManager.GetString("OnPlanBased", resourceCulture);
            }
        }
        
        public static string OnTemplateBased {
            get {
                return ResourceManager.GetString("OnTemplateBased", resourceCulture);
            }
        }
        
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        public static string OpenReportAfterCreation {
            get {
                return ResourceManager.GetString("OpenReportAfterCreation", resourceCulture);
            }
        }
        
        public static string Orientation {
            get {
                return ResourceManager.GetString("Orientation", resourceCulture);
            }
        }
        
        public static string OrientationHorizontal {
            get {
                return ResourceManager.GetString("OrientationHorizontal", resourceCulture);
            }
        }
        
        public static string OrientationVertical {
            get {
                return ResourceManager.GetString("OrientationVertical", resourceCulture);
            }
        }
        
        public static string OutOfDate {
            get {
                return ResourceManager.GetString("OutOfDate", resourceCulture);
            }
        }
        
        public static string OutOfDateEndHeader {
            get {
                return ResourceManager.GetString("OutOfDateEndHeader", resourceCulture);
            }
        }
        
        public static string OutOfDateStartHeader {
            get {
                return ResourceManager.GetString("OutOfDateStartHeader", resourceCulture);
            }
        }
        
        public static string OverflowExceptionHours {
            get {
                return ResourceManager.GetString("OverflowExceptionHours", resourceCulture);
            }
        }
        
        public static string Overloaded {
            get {
                return ResourceManager.GetString("Overloaded", resourceCulture);
            }
        }
        
        public static string Overloaded1 {
            get {
                return ResourceManager.GetString("Overloaded1", resourceCulture);
            }
        }
        
        public static string OverrideWageRate {
            get {
                return ResourceManager.GetString("OverrideWageRate", resourceCulture);
            }
        }
        
        public static string OverrideWorkingSchedule {
            get {
                return ResourceManager.GetString("OverrideWorkingSchedule", resourceCulture);
            }
        }
        
        public static string Page {
            get {
                return ResourceManager.GetString("Page", resourceCulture);
            }
        }
        
        public static string PageForming {
            get {
                return ResourceManager.GetString("PageForming", resourceCulture);
            }
        }
        
        public static string PageNumeration {
            get {
                return ResourceManager.GetString("PageNumeration", resourceCulture);
            }
        }
        
        public static string Pages {
            get {
                return ResourceManager.GetString("Pages", resourceCulture);
            }
        }
        
        public static string PageSettingsHeader {
            get {
                return ResourceManager.GetString("PageSettingsHeader", resourceCulture);
            }
        }
        
        public static string PagesToolTip {
            get {
                return ResourceManager.GetString("PagesToolTip", resourceCulture);
            }
        }
        
        public static string Paid {
            get {
                return ResourceManager.GetString("Paid", resourceCulture);
            }
        }
        
        public static string PaidHeader {
            get {
                return ResourceManager.GetString("PaidHeader", resourceCulture);
            }
        }
        
        public static string Paste {
            get {
                return ResourceManager.GetString("Paste", resourceCulture);
            }
        }
        
        public static string PercentMustBeMoreThenZero {
            get {
                return ResourceManager.GetString("PercentMustBeMoreThenZero", resourceCulture);
            }
        }
        
        public static string PercentProgress {
            get {
                return ResourceManager.GetString("PercentProgress", resourceCulture);
            }
        }
        
        public static string Percents {
            get {
                return ResourceManager.GetString("Percents", resourceCulture);
            }
        }
        
        public static string Period {
            get {
                return ResourceManager.GetString("Period", resourceCulture);
            }
        }
        
        public static string PeriodOfAttention {
            get {
                return ResourceManager.GetString("PeriodOfAttention", resourceCulture);
            }
        }
        
        public static string PeriodOfNotificationDays {
            get {
                return ResourceManager.GetString("PeriodOfNotificationDays", resourceCulture);
            }
        }
        
        public static string Plan {
            get {
                return ResourceManager.GetString("Plan", resourceCulture);
            }
        }
        
        public static string PlanAlreadyExist {
            get {
                return ResourceManager.GetString("PlanAlreadyExist", resourceCulture);
            }
        }
        
        public static string PlanCalendar {
            get {
                return ResourceManager.GetString("PlanCalendar", resourceCulture);
            }
        }
        
        public static string PlanCompletion {
            get {
                return ResourceManager.GetString("PlanCompletion", resourceCulture);
            }
        }
        
        public static string PlanCorrectionHeader {
            get {
                return ResourceManager.GetString("PlanCorrectionHeader", resourceCulture);
            }
        }
        
        public static string PlanCriticalTimeHeader {
            get {
                return ResourceManager.GetString("PlanCriticalTimeHeader", resourceCulture);
            }
        }
        
        public static string PlanedHeader {
            get {
                return ResourceManager.GetString("PlanedHeader", resourceCulture);
            }
        }
        
        public static string PlanFilterArgumentException {
            get {
                return ResourceManager.GetString("PlanFilterArgumentException", resourceCulture);
            }
        }
        
        public static string PlanHeader {
            get {
                return ResourceManager.GetString("PlanHeader", resourceCulture);
            }
        }
        
        public static string PlanIncorrectStatusArgumentException {
            get {
                return ResourceManager.GetString("PlanIncorrectStatusArgumentException", resourceCulture);
            }
        }
        
        public static string PlanIsBlocked {
            get {
                return ResourceManager.GetString("PlanIsBlocked", resourceCulture);
            }
        }
        
        public static string PlanIsEdited {
            get {
                return ResourceManager.GetString("PlanIsEdited", resourceCulture);
            }
        }
        
        public static string PlanLaunch {
            get {
                return ResourceManager.GetString("PlanLaunch", resourceCulture);
            }
        }
        
        public static string PlanList {
            get {
                return ResourceManager.GetString("PlanList", resourceCulture);
            }
        }
        
        public static string PlanLowerCase {
            get {
                return ResourceManager.GetString("PlanLowerCase", resourceCulture);
            }
        }

        public static string PlanLowerCase1 {
            get {
                return ResourceManager.GetString("PlanLowerCase1", resourceCulture);
            }
        }
        
        public static string PlanMissing {
            get {
                return ResourceManager.GetString("PlanMissing", resourceCulture);
            }
        }
        
        public static string PlanMissingInvalidOperationException {
            get {
                return ResourceManager.GetString("PlanMissingInvalidOperationException", resourceCulture);
            }
        }
        
        public static string PlanNameAlreadyExist {
            get {
                return ResourceManager.GetString("PlanNameAlreadyExist", resourceCulture);
            }
        }
        
        public static string PlanNavigationArgumentException {
            get {
                return ResourceManager.GetString("PlanNavigationArgumentException", resourceCulture);
            }
        }
        
        public static string Planned {
            get {
                return ResourceManager.GetString("Planned", resourceCulture);
            }
        }
        
        public static string Planned2 {
            get {
                return ResourceManager.GetString("Planned2", resourceCulture);
            }
        }
        
        public static string PlannedEffort {
            get {
                return ResourceManager.GetString("PlannedEffort", resourceCulture);
            }
        }
        
        public static string PlannedToGive {
            get {
                return ResourceManager.GetString("PlannedToGive", resourceCulture);
            }
        }
        
        public static string PlanningFinished {
            get {
                return ResourceManager.GetString("PlanningFinished", resourceCulture);
            }
        }
        
        public static string PlanningModuleHelp {
            get {
                return ResourceManager.GetString("PlanningModuleHelp", resourceCulture);
            }
        }
        
        public static string PlanningStarted {
            get {
                return ResourceManager.GetString("PlanningStarted", resourceCulture);
            }
        }
        
        public static string PlanProperties {
            get {
                return ResourceManager.GetString("PlanProperties", resourceCulture);
            }
        }
        
        public static string PlanReport {
            get {
                return ResourceManager.GetString("PlanReport", resourceCulture);
            }
        }
        
        public static string Plans {
            get {
                return ResourceManager.GetString("Plans", resourceCulture);
            }
        }
        
        public static string PlanSettings {
            get {
                return ResourceManager.GetString("PlanSettings", resourceCulture);
            }
        }
        
        public static string PlanSettingWillRemoved {
            get {
                return ResourceManager.GetString("PlanSettingWillRemoved", resourceCulture);
            }
        }
        
        public static string PlansNotFound {
            get {
                return ResourceManager.GetString("PlansNotFound", resourceCulture);
            }
        }
        
        public static string PlansReport {
            get {
                return ResourceManager.GetString("PlansReport", resourceCulture);
            }
        }
        
        public static string PlanWorkModeCantBeZero {
            get {
                return ResourceManager.GetString("PlanWorkModeCantBeZero", resourceCulture);
            }
        }
        
        public static string PredecessorsHeader {
            get {
                return ResourceManager.GetString("PredecessorsHeader", resourceCulture);
            }
        }
        
        public static string PreviewPreparation {
            get {
                return ResourceManager.GetString("PreviewPreparation", resourceCulture);
            }
        }
        
        public static string Print {
            get {
                return ResourceManager.GetString("Print", resourceCulture);
            }
        }
        
        public static string Print1 {
            get {
                return ResourceManager.GetString("Print1", resourceCulture);
            }
        }
        
        public static string PrintColumns {
            get {
                return ResourceManager.GetString("PrintColumns", resourceCulture);
            }
        }
        
        public static string PrinterHeader {
            get {
                return ResourceManager.GetString("PrinterHeader", resourceCulture);
            }
        }
        
        public static string PrinterSettings {
            get {
                return ResourceManager.GetString("PrinterSettings", resourceCulture);
            }
        }
        
        public static string PrintHeader {
            get {
                return ResourceManager.GetString("PrintHeader", resourceCulture);
            }
        }
        
        public static string PrintMode {
            get {
                return ResourceManager.GetString("PrintMode", resourceCulture);
            }
        }
        
        public static string PrintSettingsHeader {
            get {
                return ResourceManager.GetString("PrintSettingsHeader", resourceCulture);
            }
        }
        
        public static string Progress {
            get {
                return ResourceManager.GetString("Progress", resourceCulture);
            }
        }
        
        public static string Project {
            get {
                return ResourceManager.GetString("Project", resourceCulture);
            }
        }
        
        public static string ProjectCode {
            get {
                return ResourceManager.GetString("ProjectCode", resourceCulture);
            }
        }
        
        public static string ProjectHeader {
            get {
                return ResourceManager.GetString("ProjectHeader", resourceCulture);
            }
        }
        
        public static string ProjectName {
            get {
                return ResourceManager.GetString("ProjectName", resourceCulture);
            }
        }
        
        public static string ProjectSelection {
            get {
                return ResourceManager.GetString("ProjectSelection", resourceCulture);
            }
        }
        
        public static string PropertiesHeader {
            get {
                return ResourceManager.GetString("PropertiesHeader", resourceCulture);
            }
        }
        
        public static string Quarter {
            get {
                return ResourceManager.GetString("Quarter", resourceCulture);
            }
        }
        
        public static string Rate {
            get {
                return ResourceManager.GetString("Rate", resourceCulture);
            }
        }
        
        public static string RateHeader {
            get {
                return ResourceManager.GetString("RateHeader", resourceCulture);
            }
        }
        
        public static string Read {
            get {
                return ResourceManager.GetString("Read", resourceCulture);
            }
        }
        
        public static string ReadOnly {
            get {
                return ResourceManager.GetString("ReadOnly", resourceCulture);
            }
        }
        
        public static string ReadWrite {
            get {
                return ResourceManager.GetString("ReadWrite", resourceCulture);
            }
        }
        
        public static string ReadyTask {
            get {
                return ResourceManager.GetString("ReadyTask", resourceCulture);
            }
        }
        
        public static string ReadyTasks {
            get {
                return ResourceManager.GetString("ReadyTasks", resourceCulture);
            }
        }
        
        public static string RealSize {
            get {
                return ResourceManager.GetString("RealSize", resourceCulture);
            }
        }
        
        public static string Redo {
            get {
                return ResourceManager.GetString("Redo", resourceCulture);
            }
        }

        public static string Redo1 {
            get {
                return ResourceManager.GetString("Redo1", resourceCulture);
            }
        }
        
        public static string Reduce {
            get {
                return ResourceManager.GetString("Reduce", resourceCulture);
            }
        }
        
        public static string RemarkHeader {
            get {
                return ResourceManager.GetString("RemarkHeader", resourceCulture);
            }
        }
        
        public static string Removal {
            get {
                return ResourceManager.GetString("Removal", resourceCulture);
            }
        }
        
        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        public static string RemoveAttachment {
            get {
                return ResourceManager.GetString("RemoveAttachment", resourceCulture);
            }
        }
        
        public static string RemoveDependency {
            get {
                return ResourceManager.GetString("RemoveDependency", resourceCulture);
            }
        }
        
        public static string RemoveDependency1 {
            get {
                return ResourceManager.GetString("RemoveDependency1", resourceCulture);
            }
        }
        
        public static string RemovePlan {
            get {
                return ResourceManager.GetString("RemovePlan", resourceCulture);
            }
        }
        
        public static string RemoveResources {
            get {
                return ResourceManager.GetString("RemoveResources", resourceCulture);
            }
        }
        
        public static string RemoveSummaryPlanMessage {
            get {
                return ResourceManager.GetString("RemoveSummaryPlanMessage", resourceCulture);
            }
        }
        
        public static string RemoveSummaryPlanTitle {
            get {
                return ResourceManager.GetString("RemoveSummaryPlanTitle", resourceCulture);
            }
        }
        
        public static string RemoveSummaryTaskMessage {
            get {
                return ResourceManager.GetString("RemoveSummaryTaskMessage", resourceCulture);
            }
        }
        
        public static string RemoveSummaryTaskTitle {
            get {
                return ResourceManager.GetString("RemoveSummaryTaskTitle", resourceCulture);
            }
        }
        
        public static string RemoveTask {
            get {
                return ResourceManager.GetString("RemoveTask", resourceCulture);
            }
        }
        
        public static string RemoveUserRight {
            get {
                return ResourceManager.GetString("RemoveUserRight", resourceCulture);
            }
        }
        
        public static string RemoveWork {
            get {
                return ResourceManager.GetString("RemoveWork", resourceCulture);
            }
        }
        
        public static string RemoveWorkFromDictionary {
            get {
                return ResourceManager.GetString("RemoveWorkFromDictionary", resourceCulture);
            }
        }
        
        public static string Renew {
            get {
                return ResourceManager.GetString("Renew", resourceCulture);
            }
        }
        
        public static string ReportBuilderNotFoundException {
            get {
                return ResourceManager.GetString("ReportBuilderNotFoundException", resourceCulture);
            }
        }
        
        public static string ReportBuildMode {
            get {
                return ResourceManager.GetString("ReportBuildMode", resourceCulture);
            }
        }
        
        public static string ReportsHeader {
            get {
                return ResourceManager.GetString("ReportsHeader", resourceCulture);
            }
        }
        
        public static string RequiredAttention {
            get {
                return ResourceManager.GetString("RequiredAttention", resourceCulture);
            }
        }
        
        public static string ReserveResources {
            get {
                return ResourceManager.GetString("ReserveResources", resourceCulture);
            }
        }
        
        public static string Resource {
            get {
                return ResourceManager.GetString("Resource", resourceCulture);
            }
        }
        
        public static string ResourceCalendarsHeader {
            get {
                return ResourceManager.GetString("ResourceCalendarsHeader", resourceCulture);
            }
        }
        
        public static string ResourceHeader {
            get {
                return ResourceManager.GetString("ResourceHeader", resourceCulture);
            }
        }
        
        public static string ResourceLoad {
            get {
                return ResourceManager.GetString("ResourceLoad", resourceCulture);
            }
        }
        
        public static string ResourceName {
            get {
                return ResourceManager.GetString("ResourceName", resourceCulture);
            }
        }
        
        public static string ResourceNameHeader {
            get {
                return ResourceManager.GetString("ResourceNameHeader", resourceCulture);
            }
        }
        
        public static string ResourceRemoving {
            get {
                return ResourceManager.GetString("ResourceRemoving", resourceCulture);
            }
        }
        
        public static string Resources1 {
            get {
                return ResourceManager.GetString("Resources1", resourceCulture);
            }
        }
        
        public static string ResourceScheduleRemovingMessage {
            get {
                return ResourceManager.GetString("ResourceScheduleRemovingMessage", resourceCulture);
            }
        }
        
        public static string ResourcesPool {
            get {
                return ResourceManager.GetString("ResourcesPool", resourceCulture);
            }
        }
        
        public static string ResourcesSettings {
            get {
                return ResourceManager.GetString("ResourcesSettings", resourceCulture);
            }
        }
        
        public static string ResourcesUsageListException {
            get {
                return ResourceManager.GetString("ResourcesUsageListException", resourceCulture);
            }
        }
        
        public static string ResourceTypeHeader {
            get {
                return ResourceManager.GetString("ResourceTypeHeader", resourceCulture);
            }
        }
        
        public static string Responsible {
            get {
                return ResourceManager.GetString("Responsible", resourceCulture);
            }
        }
        
        public static string ResponsibleHeader {
            get {
                return ResourceManager.GetString("ResponsibleHeader", resourceCulture);
            }
        }
        
        public static string Restore {
            get {
                return ResourceManager.GetString("Restore", resourceCulture);
            }
        }
        
        public static string Return {
            get {
                return ResourceManager.GetString("Return", resourceCulture);
            }
        }
        
        public static string ReturnToPlanList {
            get {
                return ResourceManager.GetString("ReturnToPlanList", resourceCulture);
            }
        }
        
        public static string Revoked {
            get {
                return ResourceManager.GetString("Revoked", resourceCulture);
            }
        }
        
        public static string RevokeTaskToPlanning {
            get {
                return ResourceManager.GetString("RevokeTaskToPlanning", resourceCulture);
            }
        }
        
        public static string RibbonViewExpandRibbon {
            get {
                return ResourceManager.GetString("RibbonViewExpandRibbon", resourceCulture);
            }
        }
        
        public static string RibbonViewMinimizeRibbon {
            get {
                return ResourceManager.GetString("RibbonViewMinimizeRibbon", resourceCulture);
            }
        }
        
        public static string Right {
            get {
                return ResourceManager.GetString("Right", resourceCulture);
            }
        }
        
        public static string Saturday {
            get {
                return ResourceManager.GetString("Saturday", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string SaveDependency {
            get {
                return ResourceManager.GetString("SaveDependency", resourceCulture);
            }
        }
        
        public static string SavePlan {
            get {
                return ResourceManager.GetString("SavePlan", resourceCulture);
            }
        }
        
        public static string SaveSettingsException {
            get {
                return ResourceManager.GetString("SaveSettingsException", resourceCulture);
            }
        }
        
        public static string Scale {
            get {
                return ResourceManager.GetString("Scale", resourceCulture);
            }
        }
        
        public static string ScheduleHeader {
            get {
                return ResourceManager.GetString("ScheduleHeader", resourceCulture);
            }
        }
        
        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        public static string SelectNewPlanName {
            get {
                return ResourceManager.GetString("SelectNewPlanName", resourceCulture);
            }
        }
        
        public static string SelectPlan {
            get {
                return ResourceManager.GetString("SelectPlan", resourceCulture);
            }
        }
        
        public static string SelectPlanBaseEnd {
            get {
                return ResourceManager.GetString("SelectPlanBaseEnd", resourceCulture);
            }
        }
        
        public static string SelectPlanBaseStart {
            get {
                return ResourceManager.GetString("SelectPlanBaseStart", resourceCulture);
            }
        }
        
        public static string SelectPlanHeader {
            get {
                return ResourceManager.GetString("SelectPlanHeader", resourceCulture);
            }
        }
        
        public static string SelectPlanName {
            get {
                return ResourceManager.GetString("SelectPlanName", resourceCulture);
            }
        }
        
        public static string SelectProject {
            get {
                return ResourceManager.GetString("SelectProject", resourceCulture);
            }
        }
        
        public static string SelectResources {
            get {
                return ResourceManager.GetString("SelectResources", resourceCulture);
            }
        }
        
        public static string SelectTask {
            get {
                return ResourceManager.GetString("SelectTask", resourceCulture);
            }
        }
        
        public static string SelectTaskWork {
            get {
                return ResourceManager.GetString("SelectTaskWork", resourceCulture);
            }
        }
        
        public static string SendDocToPrintFailed {
            get {
                return ResourceManager.GetString("SendDocToPrintFailed", resourceCulture);
            }
        }
        
        public static string SendTime {
            get {
                return ResourceManager.GetString("SendTime", resourceCulture);
            }
        }
        
        public static string SendTimeHeader {
            get {
                return ResourceManager.GetString("SendTimeHeader", resourceCulture);
            }
        }
        
        public static string SendToArchive {
            get {
                return ResourceManager.GetString("SendToArchive", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string Show {
            get {
                return ResourceManager.GetString("Show", resourceCulture);
            }
        }
        
        public static string Size {
            get {
                return ResourceManager.GetString("Size", resourceCulture);
            }
        }
        
        public static string Spent {
            get {
                return ResourceManager.GetString("Spent", resourceCulture);
            }
        }
        
        public static string Standart {
            get {
                return ResourceManager.GetString("Standart", resourceCulture);
            }
        }
        
        public static string StandartCalendar {
            get {
                return ResourceManager.GetString("StandartCalendar", resourceCulture);
            }
        }
        
        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        public static string Start1 {
            get {
                return ResourceManager.GetString("Start1", resourceCulture);
            }
        }
        
        public static string StartDateHeader {
            get {
                return ResourceManager.GetString("StartDateHeader", resourceCulture);
            }
        }
        
        public static string StartHeader {
            get {
                return ResourceManager.GetString("StartHeader", resourceCulture);
            }
        }
        
        public static string StartHeader1 {
            get {
                return ResourceManager.GetString("StartHeader1", resourceCulture);
            }
        }
        
        public static string StartHeader2 {
            get {
                return ResourceManager.GetString("StartHeader2", resourceCulture);
            }
        }
        
        public static string StateHeader {
            get {
                return ResourceManager.GetString("StateHeader", resourceCulture);
            }
        }
        
        public static string StatusNotDefined {
            get {
                return ResourceManager.GetString("StatusNotDefined", resourceCulture);
            }
        }
        
        public static string Subdivision {
            get {
                return ResourceManager.GetString("Subdivision", resourceCulture);
            }
        }
        
        public static string SubPlanRemoving {
            get {
                return ResourceManager.GetString("SubPlanRemoving", resourceCulture);
            }
        }
        
        public static string SubPlanRemovingCapture {
            get {
                return ResourceManager.GetString("SubPlanRemovingCapture", resourceCulture);
            }
        }
        
        public static string SuccessfullyObtainingLicense {
            get {
                return ResourceManager.GetString("SuccessfullyObtainingLicense", resourceCulture);
            }
        }
        
        public static string SummaryTaskName {
            get {
                return ResourceManager.GetString("SummaryTaskName", resourceCulture);
            }
        }
        
        public static string SummaryWork {
            get {
                return ResourceManager.GetString("SummaryWork", resourceCulture);
            }
        }
        
        public static string SummaryWorkOfPlan {
            get {
                return ResourceManager.GetString("SummaryWorkOfPlan", resourceCulture);
            }
        }
        
        public static string Sunday {
            get {
                return ResourceManager.GetString("Sunday", resourceCulture);
            }
        }
        
        public static string SureInContinue {
            get {
                return ResourceManager.GetString("SureInContinue", resourceCulture);
            }
        }
        
        public static string SureInPlanRemoving {
            get {
                return ResourceManager.GetString("SureInPlanRemoving", resourceCulture);
            }
        }
        
        public static string SureInRemoving {
            get {
                return ResourceManager.GetString("SureInRemoving", resourceCulture);
            }
        }
        
        public static string TakeTaskToExecute {
            get {
                return ResourceManager.GetString("TakeTaskToExecute", resourceCulture);
            }
        }
        
        public static string TakeToExecute {
            get {
                return ResourceManager.GetString("TakeToExecute", resourceCulture);
            }
        }
        
        public static string Task {
            get {
                return ResourceManager.GetString("Task", resourceCulture);
            }
        }
        
        public static string TaskBreak {
            get {
                return ResourceManager.GetString("TaskBreak", resourceCulture);
            }
        }
        
        public static string TaskDontHand {
            get {
                return ResourceManager.GetString("TaskDontHand", resourceCulture);
            }
        }
        
        public static string TaskFinish {
            get {
                return ResourceManager.GetString("TaskFinish", resourceCulture);
            }
        }
        
        public static string TaskHand {
            get {
                return ResourceManager.GetString("TaskHand", resourceCulture);
            }
        }
        
        public static string TaskHeader {
            get {
                return ResourceManager.GetString("TaskHeader", resourceCulture);
            }
        }
        
        public static string TaskJournal {
            get {
                return ResourceManager.GetString("TaskJournal", resourceCulture);
            }
        }
        
        public static string TaskNone {
            get {
                return ResourceManager.GetString("TaskNone", resourceCulture);
            }
        }
        
        public static string TaskReady {
            get {
                return ResourceManager.GetString("TaskReady", resourceCulture);
            }
        }
        
        public static string TasksHeader {
            get {
                return ResourceManager.GetString("TasksHeader", resourceCulture);
            }
        }
        
        public static string TasksReport {
            get {
                return ResourceManager.GetString("TasksReport", resourceCulture);
            }
        }
        
        public static string TaskStart {
            get {
                return ResourceManager.GetString("TaskStart", resourceCulture);
            }
        }
        
        public static string TaskWasFinished {
            get {
                return ResourceManager.GetString("TaskWasFinished", resourceCulture);
            }
        }
        
        public static string Template {
            get {
                return ResourceManager.GetString("Template", resourceCulture);
            }
        }
        
        public static string TemplateHeader {
            get {
                return ResourceManager.GetString("TemplateHeader", resourceCulture);
            }
        }
        
        public static string TemplateLowerCase {
            get {
                return ResourceManager.GetString("TemplateLowerCase", resourceCulture);
            }
        }
        
        public static string Templates {
            get {
                return ResourceManager.GetString("Templates", resourceCulture);
            }
        }
        
        public static string Theme {
            get {
                return ResourceManager.GetString("Theme", resourceCulture);
            }
        }
        
        public static string ThemeHeader {
            get {
                return ResourceManager.GetString("ThemeHeader", resourceCulture);
            }
        }
        
        public static string ThisMonth {
            get {
                return ResourceManager.GetString("ThisMonth", resourceCulture);
            }
        }
        
        public static string ThisWeek {
            get {
                return ResourceManager.GetString("ThisWeek", resourceCulture);
            }
        }
        
        public static string Thursday {
            get {
                return ResourceManager.GetString("Thursday", resourceCulture);
            }
        }
        
        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        public static string TitleHeader {
            get {
                return ResourceManager.GetString("TitleHeader", resourceCulture);
            }
        }
        
        public static string Today {
            get {
                return ResourceManager.GetString("Today", resourceCulture);
            }
        }
        
        public static string Tomorrow {
            get {
                return ResourceManager.GetString("Tomorrow", resourceCulture);
            }
        }
        
        public static string TotalTime {
            get {
                return ResourceManager.GetString("TotalTime", resourceCulture);
            }
        }
        
        public static string TotalTimeHeader {
            get {
                return ResourceManager.GetString("TotalTimeHeader", resourceCulture);
            }
        }
        
        public static string TrialPeriodExpired {
            get {
                return ResourceManager.GetString("TrialPeriodExpired", resourceCulture);
            }
        }
        
        public static string TryIssueTaskWithoutResource {
            get {
                return ResourceManager.GetString("TryIssueTaskWithoutResource", resourceCulture);
            }
        }
        
        public static string TryToAddSubplanFailed {
            get {
                return ResourceManager.GetString("TryToAddSubplanFailed", resourceCulture);
            }
        }
        
        public static string TryToRestoreArchivePlanInvalidOperationException {
            get {
                return ResourceManager.GetString("TryToRestoreArchivePlanInvalidOperationException", resourceCulture);
            }
        }
        
        public static string TryToRestorePlanInvalidOperationException {
            get {
                return ResourceManager.GetString("TryToRestorePlanInvalidOperationException", resourceCulture);
            }
        }
        
        public static string Tuesday {
            get {
                return ResourceManager.GetString("Tuesday", resourceCulture);
            }
        }
        
        public static string TwoPage {
            get {
                return ResourceManager.GetString("TwoPage", resourceCulture);
            }
        }
        
        public static string TypeOfValueHeader {
            get {
                return ResourceManager.GetString("TypeOfValueHeader", resourceCulture);
            }
        }
        
        public static string UnableStopTask {
            get {
                return ResourceManager.GetString("UnableStopTask", resourceCulture);
            }
        }
        
        public static string Underused {
            get {
                return ResourceManager.GetString("Underused", resourceCulture);
            }
        }
        
        public static string Underused1 {
            get {
                return ResourceManager.GetString("Underused1", resourceCulture);
            }
        }
        
        public static string Undo {
            get {
                return ResourceManager.GetString("Undo", resourceCulture);
            }
        }
        
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        public static string Unknown1 {
            get {
                return ResourceManager.GetString("Unknown1", resourceCulture);
            }
        }
        
        public static string UnSupported {
            get {
                return ResourceManager.GetString("UnSupported", resourceCulture);
            }
        }
        
        public static string UnsupportedPlanStateArgumentException {
            get {
                return ResourceManager.GetString("UnsupportedPlanStateArgumentException", resourceCulture);
            }
        }
        
        public static string Up {
            get {
                return ResourceManager.GetString("Up", resourceCulture);
            }
        }
        
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        public static string UpdatePlan {
            get {
                return ResourceManager.GetString("UpdatePlan", resourceCulture);
            }
        }
        
        public static string Usage {
            get {
                return ResourceManager.GetString("Usage", resourceCulture);
            }
        }
        
        public static string UseCustomSchedule {
            get {
                return ResourceManager.GetString("UseCustomSchedule", resourceCulture);
            }
        }
        
        public static string UseIndividualSchedule {
            get {
                return ResourceManager.GetString("UseIndividualSchedule", resourceCulture);
            }
        }
        
        public static string UseResourcePool {
            get {
                return ResourceManager.GetString("UseResourcePool", resourceCulture);
            }
        }
        
        public static string UserHeader {
            get {
                return ResourceManager.GetString("UserHeader", resourceCulture);
            }
        }
        
        public static string UserRightsEditing {
            get {
                return ResourceManager.GetString("UserRightsEditing", resourceCulture);
            }
        }
        
        public static string ValueHeader {
            get {
                return ResourceManager.GetString("ValueHeader", resourceCulture);
            }
        }
        
        public static string ValueMustBeSet {
            get {
                return ResourceManager.GetString("ValueMustBeSet", resourceCulture);
            }
        }
        
        public static string View {
            get {
                return ResourceManager.GetString("View", resourceCulture);
            }
        }
        
        public static string VisibleGanntAndVisibleList {
            get {
                return ResourceManager.GetString("VisibleGanntAndVisibleList", resourceCulture);
            }
        }
        
        public static string VisibleGanttChart {
            get {
                return ResourceManager.GetString("VisibleGanttChart", resourceCulture);
            }
        }
        
        public static string VisibleGanttChartAndWorkList {
            get {
                return ResourceManager.GetString("VisibleGanttChartAndWorkList", resourceCulture);
            }
        }
        
        public static string WaitingTasks {
            get {
                return ResourceManager.GetString("WaitingTasks", resourceCulture);
            }
        }
        
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        public static string WasStarted {
            get {
                return ResourceManager.GetString("WasStarted", resourceCulture);
            }
        }
        
        public static string Wednesday {
            get {
                return ResourceManager.GetString("Wednesday", resourceCulture);
            }
        }
        
        public static string Week {
            get {
                return ResourceManager.GetString("Week", resourceCulture);
            }
        }
        
        public static string WeekDaysHeader {
            get {
                return ResourceManager.GetString("WeekDaysHeader", resourceCulture);
            }
        }
        
        public static string WithoutName {
            get {
                return ResourceManager.GetString("WithoutName", resourceCulture);
            }
        }
        
        public static string WithoutProject {
            get {
                return ResourceManager.GetString("WithoutProject", resourceCulture);
            }
        }
        
        public static string Work {
            get {
                return ResourceManager.GetString("Work", resourceCulture);
            }
        }
        
        public static string Work1 {
            get {
                return ResourceManager.GetString("Work1", resourceCulture);
            }
        }
        
        public static string WorkAndTaskResourcesNotEqual {
            get {
                return ResourceManager.GetString("WorkAndTaskResourcesNotEqual", resourceCulture);
            }
        }
        
        public static string WorkDictionary {
            get {
                return ResourceManager.GetString("WorkDictionary", resourceCulture);
            }
        }
        
        public static string WorkFromDictionary {
            get {
                return ResourceManager.GetString("WorkFromDictionary", resourceCulture);
            }
        }
        
        public static string WorkHeader {
            get {
                return ResourceManager.GetString("WorkHeader", resourceCulture);
            }
        }
        
        public static string WorkHeader1 {
            get {
                return ResourceManager.GetString("WorkHeader1", resourceCulture);
            }
        }
        
        public static string WorkingWithPlanPeople {
            get {
                return ResourceManager.GetString("WorkingWithPlanPeople", resourceCulture);
            }
        }
        
        public static string WorkList {
            get {
                return ResourceManager.GetString("WorkList", resourceCulture);
            }
        }
        
        public static string WorkPrecededOtherWork {
            get {
                return ResourceManager.GetString("WorkPrecededOtherWork", resourceCulture);
            }
        }
        
        public static string WorkProperties {
            get {
                return ResourceManager.GetString("WorkProperties", resourceCulture);
            }
        }
        
        public static string WorksCount {
            get {
                return ResourceManager.GetString("WorksCount", resourceCulture);
            }
        }
        
        public static string WorksCount1 {
            get {
                return ResourceManager.GetString("WorksCount1", resourceCulture);
            }
        }
        
        public static string WorkSettingWillRemoved {
            get {
                return ResourceManager.GetString("WorkSettingWillRemoved", resourceCulture);
            }
        }
        
        public static string WorksExecution {
            get {
                return ResourceManager.GetString("WorksExecution", resourceCulture);
            }
        }
        
        public static string WorksForAllPlansHeader {
            get {
                return ResourceManager.GetString("WorksForAllPlansHeader", resourceCulture);
            }
        }
        
        public static string WorksForAllPlansHeader1 {
            get {
                return ResourceManager.GetString("WorksForAllPlansHeader1", resourceCulture);
            }
        }
        
        public static string WorksFromPlan {
            get {
                return ResourceManager.GetString("WorksFromPlan", resourceCulture);
            }
        }
        
        public static string WorksHeader {
            get {
                return ResourceManager.GetString("WorksHeader", resourceCulture);
            }
        }
        
        public static string WorkTimeCannotBeNegative {
            get {
                return ResourceManager.GetString("WorkTimeCannotBeNegative", resourceCulture);
            }
        }
        
        public static string WorkTimeCannotBeZero {
            get {
                return ResourceManager.GetString("WorkTimeCannotBeZero", resourceCulture);
            }
        }
        
        public static string WorkTimeHeader {
            get {
                return ResourceManager.GetString("WorkTimeHeader", resourceCulture);
            }
        }
        
        public static string WorkTimeMoreThen24 {
            get {
                return ResourceManager.GetString("WorkTimeMoreThen24", resourceCulture);
            }
        }
        
        public static string WorkType {
            get {
                return ResourceManager.GetString("WorkType", resourceCulture);
            }
        }
        
        public static string WrongIniciator {
            get {
                return ResourceManager.GetString("WrongIniciator", resourceCulture);
            }
        }
        
        public static string Year {
            get {
                return ResourceManager.GetString("Year", resourceCulture);
            }
        }
        
        public static string Yesterday {
            get {
                return ResourceManager.GetString("Yesterday", resourceCulture);
            }
        }
        
        public static string YouAreNotAuthor {
            get {
                return ResourceManager.GetString("YouAreNotAuthor", resourceCulture);
            }
        }
        
        public static string YouMustChoosePlan {
            get {
                return ResourceManager.GetString("YouMustChoosePlan", resourceCulture);
            }
        }
        
        public static string YouMustChooseTemplate {
            get {
                return ResourceManager.GetString("YouMustChooseTemplate", resourceCulture);
            }
        }
    }
}

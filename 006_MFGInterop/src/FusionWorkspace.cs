namespace MFGInterop
{
    /// <summary>
    /// Values are grouped by hundreds: 1 for design, the 100s for generative, the 200s for
    /// simulation and the 300s for manufacture. Manufacture starts at 301. Add new entries inside
    /// their group's range.
    /// </summary>
    public enum FusionWorkspace
    {
        eUndefined                              = 0,
        eDesignModeling                         = 1,

        eGenerativeStructuralComponent          = 100,
        eGenerativeFluidPath                    = 101,

        eSimulationThermal                      = 200,
        eSimulationThermalStress                = 201,
        eSimulationDynamicEventSimulation       = 202,
        eSimulationShapeOptimization            = 203,
        eSimulationNonlinearStaticStress        = 204,
        eSimulationPlasticInjectionMolding      = 205,
        eSimulationStaticStress                 = 206,
        eSimulationStructuralBuckling           = 207,
        eSimulationModalFrequencies             = 208,
        eSimulationElectronicsCooling           = 209,
        eSimulationQuasiStaticEventSimulation   = 210,
        
        
        eManufactureAdditive                    = 301,
        eManufactureSubtractive                 = 302,
        eManufactureManualInspection            = 303,
    }

    #region CloudService
    /// <summary>
    /// Returned from the WIP DM Service to the MfgManager to notify the result of the communication with the Cloud
    /// </summary>
    public enum CloudServiceResult
    {
        /// <summary>
        /// Zero is success; every other value names a kind of failure.
        /// </summary>
        Success = 0,
        DefaultError = 1,
        IsWipObjectMissing = 2,
        WipDmError = 3,
        StorageError = 4,
    }

    /// <summary>
    /// Set of system tasks
    /// </summary>
    public enum Category
    {
        PreparingSpace = 0,     // Query WipDm Vault FS API 
        SavingBrowserNode = 1,  // Saving (IFI browser Node)
        UploadingToSpace = 2,   // Uploading to Fusion Space 
        WipdmManipulation = 3,  // Creating or Updating (Fusion/IFI - Link in Inventor Session) 
        DownloadingToSpace = 4, // Downloading to Fusion Space 
    }
    #endregion
    }

/*
 * Converts another mod's configuration file into Threshold settings in two steps through callbacks
 * registered with CyribexConversion. The preview callback builds a Plan and keeps it in current.
 * The Plan holds the session generation, hashes of the source and Threshold config files, a
 * snapshot of every Threshold setting and the values to write. Apply takes a document only if it
 * is that same Plan object, then rechecks the generation, the snapshot and both hashes before it
 * validates, backs up and writes. The wayfare flag chooses which importer supplies the
 * registration id, source GUID, display name, file name and parser.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BepInEx;
using BepInEx.Configuration;
using ZalraRia.Cyribex.Crucible;
using ZalraRia.Threshold.Config;
using ZalraRia.Threshold.Conversion;
using ZalraRia.Threshold.Localization;

namespace ZalraRia.Threshold.Runtime.Conversion {
    /// <summary>
    /// Imports one supported source's configuration into Threshold's settings. Preview reads and
    /// hashes the files; apply accepts only that same preview, takes a backup and writes atomically.
    /// The source file itself is never touched.
    /// </summary>
    public sealed class ThresholdSourceConversion : IDisposable {
        /// <summary>
        /// Fixed at construction; true selects WayfareImport, false selects PortalSelectorImport,
        /// everywhere the source differs.
        /// </summary>
        private readonly bool wayfare;
        private readonly ConfigFile config;
        private readonly ThresholdConfig settings;
        private readonly CyribexLog log;
        /// <summary>
        /// Handle returned by CyribexConversion.Register, kept so Dispose can release it.
        /// </summary>
        private IDisposable registration;
        /// <summary>
        /// Plan from the latest preview callback; Apply only accepts this exact object, and Dispose
        /// clears it.
        /// </summary>
        private Plan current;
        private bool disposed;

        public ThresholdSourceConversion(ConfigFile config, ThresholdConfig settings, CyribexLog log,
            bool wayfare = false) {
            this.wayfare = wayfare;
            this.config = config ?? throw new ArgumentNullException("config");
            this.settings = settings ?? throw new ArgumentNullException("settings");
            this.log = log ?? throw new ArgumentNullException("log");
            // The availability check needs CanPreview and an existing source file, the preview
            // callback stores its Plan in current before returning it, and the apply callback
            // ignores the choices argument.
            registration = CyribexConversion.Register(new ConversionRegistration(
                wayfare ? WayfareImport.RegistrationId : PortalSelectorImport.RegistrationId, Plugin.Guid,
                wayfare ? WayfareImport.SourceGuid : PortalSelectorImport.SourceGuid, SourceName,
                () => CanPreview && File.Exists(SourcePath), () => current = Preview(),
                (document, choices, backup) => Apply(document, backup)));
        }

        private string SourceName => wayfare ? WayfareImport.SourceName : PortalSelectorImport.SourceName;
        private string SourcePath => Path.Combine(Paths.ConfigPath,
            wayfare ? WayfareImport.FileName : PortalSelectorImport.FileName);

        /// <summary>
        /// False once disposed, before the plugin reports Ready, or while the local session isn't
        /// the authority.
        /// </summary>
        private bool CanPreview { get => !disposed && Plugin.Ready && ZalraRia.Cyribex.Crucible.Plugin.Session.IsAuthority; }

        /// <summary>
        /// Returns the marker "missing" for an absent file so comparisons still work; otherwise the
        /// Base64 SHA-256 of the bytes, which is 44 characters and so can never equal the marker.
        /// </summary>
        private static string Hash(string path) {
            if (!File.Exists(path)) return "missing";
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(path)));
        }

        private Plan Preview() {
            if (!CanPreview)
                throw new InvalidOperationException("The current authority is required to preview the " + SourceName + " import.");
            // Generation and both hashes are captured before anything is read, so Apply can detect
            // a session change or any later edit to either file.
            Plan plan = new Plan { Generation = ZalraRia.Cyribex.Crucible.Plugin.Session.Generation, SourceHash = Hash(SourcePath), ConfigHash = Hash(config.ConfigFilePath) };
            if (plan.SourceHash == "missing")
                throw new FileNotFoundException(SourceName + "'s configuration is missing.", SourcePath);
            string text = File.ReadAllText(SourcePath);
            // Hashing again after the read rejects a source rewritten between the first hash and
            // ReadAllText, so the stored hash matches the text actually parsed.
            if (Hash(SourcePath) != plan.SourceHash)
                throw new InvalidOperationException(SourceName + "'s configuration changed while reading.");
            // Snapshot of every setting's current value, compared entry by entry in Apply.
            foreach (ThresholdSetting setting in ThresholdSettings.All) plan.Before[setting.Id] = settings.Entry(setting).BoxedValue;
            string previous = Convert.ToString(plan.Before[ThresholdSettings.Internal.ImportedFrom.Id],
                CultureInfo.InvariantCulture);
            ImportPlan parsed = wayfare ? WayfareImport.Plan(text) : PortalSelectorImport.Plan(text);
            // If two items name the same setting, the later value wins.
            foreach (ImportItem item in parsed.Items) plan.Settings[item.Setting.Id] = item.Value;
            // The ImportedFrom marker is added only when something was imported. A file that
            // yields only notes leaves Settings empty and fails on the next line.
            if (parsed.Items.Count > 0) plan.Settings[ThresholdSettings.Internal.ImportedFrom.Id] = ImportMarker.Add(previous, SourceName);
            if (plan.Settings.Count == 0) throw new FormatException(SourceName + "'s configuration holds no setting Threshold imports.");
            // Translated notes come first, then one "Set id = value" line per entry; Plan.ToString
            // joins them with newlines.
            plan.Lines = parsed.Notes.Select(note => ThresholdText.Text(ThresholdTextKeys.Note(note)))
                .Concat(plan.Settings.Select(pair => "Set " + pair.Key + " = " + pair.Value)).ToArray();
            ((IValidatedConversionTarget)CyribexConversion.Target(config)).Validate(plan.Settings);
            return plan;
        }

        private object Apply(object document, bool backup) {
            Plan plan = current;
            // A missing backup flag fails here, as does a document other than the stored Plan or a
            // session generation that moved since preview. A Plan already applied is also refused,
            // through the generation set below.
            if (!CanPreview || !backup || plan == null || !ReferenceEquals(document, plan) ||
                plan.Generation != ZalraRia.Cyribex.Crucible.Plugin.Session.Generation)
                throw new InvalidOperationException("Apply requires the current authority, this converter's fresh preview and backups.");
            // Boxed values are compared with Equals, so any setting changed after the snapshot,
            // including one changed back to an equal value of another type, forces a new preview.
            foreach (KeyValuePair<string, object> pair in plan.Before)
                if (!Equals(settings.Entry(ThresholdSettings.All.Single(s => s.Id == pair.Key)).BoxedValue, pair.Value))
                    throw new InvalidOperationException("Threshold settings changed after Preview; preview again.");
            if (Hash(SourcePath) != plan.SourceHash || Hash(config.ConfigFilePath) != plan.ConfigHash)
                throw new InvalidOperationException("A configuration file changed after Preview; preview again.");
            IValidatedConversionTarget target = (IValidatedConversionTarget)CyribexConversion.Target(config);
            target.Validate(plan.Settings);
            target.Backup();
            // Marks the Plan spent before writing, so a repeat Apply fails the generation check
            // while the session generation isn't -1, even if the write below throws.
            plan.Generation = -1;
            target.WriteAtomic(plan.Settings);
            // Count - 1 leaves out the ImportedFrom marker: three imported items give four entries
            // and a reported count of 3.
            string message = ThresholdText.Format("import_done", plan.Settings.Count - 1, SourceName);
            ThresholdText.Centre(message, log);
            log.Info(message);
            return "Applied with a backup. " + SourceName + "'s file is retained.";
        }

        /// <summary>
        /// Safe to call twice; after the first call CanPreview is false and the registration is
        /// gone.
        /// </summary>
        public void Dispose() {
            disposed = true;
            current = null;
            registration?.Dispose();
            registration = null;
        }

        /// <summary>
        /// One preview's state; Generation becomes -1 once applied.
        /// </summary>
        private sealed class Plan {
            internal long Generation;
            internal string SourceHash = "";
            internal string ConfigHash = "";
            internal readonly Dictionary<string, object> Settings = new Dictionary<string, object>(StringComparer.Ordinal);
            internal readonly Dictionary<string, object> Before = new Dictionary<string, object>(StringComparer.Ordinal);
            internal IReadOnlyList<string> Lines = Array.Empty<string>();
            public override string ToString() { return string.Join("\n", Lines); }
        }
    }
}

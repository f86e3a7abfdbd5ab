/*
 * Maps a Setting row: a string Key with its Value and a ValueType text, keyed for lookup by
 * SettingRepository.
 */
using Intel.OBRORIO.Infrastructure;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Intel.OBRORIO.LocalData.Model
{
    public class Setting: baseEntity
    {
        [Key]
        [StringLength(100)]
        public string Key { get; set; }
        public string Value { get; set; }
        [StringLength(50)]
        public string ValueType { get; set; }
    }
}
